namespace Sytazo.Updater;

/// <summary>
/// All checks, installs and restarts; Restart only ends the application's processes and starts it
/// again.
/// </summary>
internal enum RequestedTask
{
    All,
    Restart
}
