using System.Windows;

namespace Sytazo.Updater.Views;

/// <summary>
/// The newer prompt: borderless, with its title and a close button drawn in the window.
/// </summary>
internal partial class NewPromptWindow : IPromptWindow
{
    private UpdateState _state;

    public NewPromptWindow()
    {
        InitializeComponent();
    }

    public UpdateState State
    {
        get => _state;
        set
        {
            _state = value;
            StateText.Text = Lang.Get(value.ToString());
        }
    }

    public double Progress
    {
        get => ProgressBar.Value;
        set => ProgressBar.Value = value;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
