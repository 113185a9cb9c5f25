namespace Sytazo.Updater.Views;

/// <summary>
/// A prompt window that shows the updater's state and progress. Window supplies Title, IsVisible,
/// Show and ShowDialog.
/// </summary>
internal interface IPromptWindow
{
    UpdateState State { get; set; }

    string Title { get; set; }

    /// <summary>
    /// From 0 to 100.
    /// </summary>
    double Progress { get; set; }

    bool IsVisible { get; }

    void Show();

    bool? ShowDialog();
}
