namespace Sytazo.Updater;

/// <summary>
/// How the updater was started: Normal shows the prompt window, UserStart runs without it.
/// </summary>
internal enum StartupType
{
    Normal,
    UserStart
}
