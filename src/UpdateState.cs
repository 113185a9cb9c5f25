namespace Sytazo.Updater;

/// <summary>
/// The states a prompt window shows. Each name is also the key of its text in the language
/// dictionaries.
/// </summary>
internal enum UpdateState
{
    Waiting,
    Checking,
    Updating,
    Succeeded,
    Latest,
    Failed
}
