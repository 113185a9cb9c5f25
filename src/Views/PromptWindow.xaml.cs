namespace Sytazo.Updater.Views;

/// <summary>
/// The plain prompt: a small dialog with the system's title bar.
/// </summary>
internal partial class PromptWindow : IPromptWindow
{
    private UpdateState _state;

    public PromptWindow()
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
}
