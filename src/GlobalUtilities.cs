using System.Diagnostics;

namespace Sytazo.Updater;

internal static class GlobalUtilities
{
    /// <summary>
    /// Starts the file through explorer.exe, so it runs as the desktop's user and not with the
    /// updater's rights.
    /// </summary>
    public static void StartProcessViaExplorer(string path)
    {
        Logger.LogMessage("Starting via explorer: " + path);
        Process.Start("explorer.exe", $"\"{path}\"")?.Dispose();
    }
}
