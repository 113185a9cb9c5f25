/*
 * Shared static slots for the current update config and the parsed startup arguments.
 */
namespace Sytazo.Updater;

internal static class GlobalApi
{
    internal static UpdateConfig UpdateConfig { get; set; }

    internal static StartupArgs StartupArgs { get; set; }
}
