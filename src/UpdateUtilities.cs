using System;
using Microsoft.Win32;

namespace Sytazo.Updater;

internal static class UpdateUtilities
{
    /// <summary>
    /// Reads HKEY_LOCAL_MACHINE\SOFTWARE\registryKey\valueName as a string. Throws where the key or
    /// the value is missing, so the caller keeps what it read before.
    /// </summary>
    public static string GetValueFromRegistry(string valueName, string registryKey)
    {
        using var key = Registry.LocalMachine?.OpenSubKey($@"SOFTWARE\{registryKey}")
                        ?? throw new InvalidOperationException($@"Missing registry key HKEY_LOCAL_MACHINE\SOFTWARE\{registryKey}.");

        var value = key.GetValue(valueName)
                    ?? throw new InvalidOperationException($@"Missing registry value {valueName} under HKEY_LOCAL_MACHINE\SOFTWARE\{registryKey}.");

        return value.ToString();
    }
}
