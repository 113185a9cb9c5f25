/*
 * Holds the settings for one update run. It is built either from explicit app values or from a
 * config file read by LiteConfig, and in both cases the registry key is read afterwards. The file
 * constructor copies each public property that has a non-empty entry of the same name, parsing
 * bool properties and setting all others as strings. The registry read comes last, so its results
 * replace any file values for OldVersion, InstallPath, AppExePath and Path.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Sytazo.Updater;

internal class UpdateConfig
{
    public bool IsManual { get; set; }

    public string AppName { get; private set; }
        
    public string AppKey { get; private set; }

    public string RegistryKey { get; private set; }

    public string AutoStart { get; set; }

    public string InstallPath { get; set; }
        
    public string Path { get; private set; }
        
    public string AppExePath { get; private set; }
        
    public string OldVersion { get; set; }

    public string NewVersion { get; set; }

    public string PackagePath { get; set; }

    public string Processes { get; set; }

    /// <summary>
    /// These are the value names read under RegistryKey. The file constructor can change them
    /// before the registry read uses them.
    /// </summary>
    public string RegistryPathKey { get; set; } = "path";

    public string RegistryExePathKey { get; set; } = "ExePath";

    public string RegistryVersionKey { get; set; } = "version";

    public UpdateConfig(string appName, string appKey, string registryKey, string autoStart = "true")
    {
        AppName = appName;
        AppKey = appKey;
        RegistryKey = registryKey;
        AutoStart = autoStart;
        GetDataFromRegistry();
    }

    public UpdateConfig(string configFile)
    {
        LiteConfig config = LiteConfig.Load(configFile);

        var properties = GetType().GetProperties();
        foreach (var propertyInfo in properties)
        {
            string str = config.TryGet(propertyInfo.Name);
            if (!string.IsNullOrEmpty(str))
            {
                if (propertyInfo.PropertyType == typeof(bool))
                {
                    if (bool.TryParse(str, out bool b))
                    {
                        propertyInfo.SetValue(this, b);
                    }
                }
                else
                {
                    // Every property here is a string or a bool. Reflection also reaches the
                    // private setters, so values such as AppName can come from the file.
                    propertyInfo.SetValue(this, str);
                }
            }
        }

        GetDataFromRegistry();
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("The update config:");
        var properties = GetType().GetProperties();
        foreach (var propertyInfo in properties)
        {
            sb.AppendLine($"   {propertyInfo.Name}: {propertyInfo.GetValue(this, null)}");
        }

        string record = sb.ToString();
        // Cuts off the line break that the last AppendLine added, so the text ends on the last
        // property.
        int index = record.LastIndexOf(Environment.NewLine, StringComparison.Ordinal);

        return record.Remove(index);
    }

    private void GetDataFromRegistry()
    {
        try
        {
            OldVersion = UpdateUtilities.GetValueFromRegistry(RegistryVersionKey, RegistryKey);
            InstallPath = UpdateUtilities.GetValueFromRegistry(RegistryPathKey, RegistryKey);
            AppExePath = UpdateUtilities.GetValueFromRegistry(RegistryExePathKey, RegistryKey);
            // Always reads the value named "path". InstallPath uses RegistryPathKey, which differs
            // from "path" only if it has been changed.
            Path = UpdateUtilities.GetValueFromRegistry("path", RegistryKey);
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
    }
}
