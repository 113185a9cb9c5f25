/*
 * Parses the command line passed to the WPF app into typed startup settings. It starts from
 * defaults and replaces only the values that parse. The arguments are joined with spaces and read
 * in one of two formats: option pairs such as "-task All -lang zh-CHS" when there is no semicolon,
 * or a positional "type;lang;task" string otherwise. Unknown options keep their defaults. The
 * result is logged by reflecting over the public properties.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace Sytazo.Updater;

internal class StartupArgs
{
    public StartupType StartupType { get; set; }

    public string Language { get; set; }

    public RequestedTask Task { get; set; }

    public string Context { get; set; }

    public string CollectorKey { get; set; }

    public Version Version { get; set; }

    public string InstallPath { get; set; }

    public string ConfigFileName { get; set; }

    /// <summary>
    /// An -ismanual value that fails to parse sets this to false, because bool.TryParse writes
    /// false on failure.
    /// </summary>
    public bool IsManual { get; set; } = true;

    public StartupArgs(StartupEventArgs e)
    {
        LoadStartArgs(e);
    }

    /// <summary>
    /// Joins the property values in reflection order with ';' and no names. The Last() check leaves
    /// out the separator after the final value.
    /// </summary>
    public override string ToString()
    {
        PropertyInfo[] properties = GetType().GetProperties();
        StringBuilder sb = new StringBuilder();
        foreach (PropertyInfo propertyInfo in properties)
        {
            if (propertyInfo == properties.Last())
            {
                sb.Append($"{propertyInfo.GetValue(this, null)}");
            }
            else
            {
                sb.Append($"{propertyInfo.GetValue(this, null)};");
            }
        }

        return sb.ToString();
    }

    private void LoadStartArgs(StartupEventArgs e)
    {
        string language = "en";
        string context = string.Empty;
        string collectorKey = string.Empty;
        Version version = new Version();
        string installPath = string.Empty;
        RequestedTask task = RequestedTask.All;
        StartupType startupType = StartupType.UserStart;
        bool isManual = true;
        string configFileName = GlobalConfig.UpdateConfigFile;
        // With no arguments, every default stands: English, task All, UserStart and manual.
        if (!e.Args.Any())
        {
            Logger.LogMessage("Empty startup args.");
        }
        else
        {
            // Arguments are rejoined with single spaces, so a space inside one argument can no
            // longer be told apart from a separator.
            StringBuilder startupParameter = new StringBuilder(e.Args[0]);
            for (int i = 1; i < e.Args.Length; i++)
            {
                startupParameter.Append($" {e.Args[i]}");
            }

            Logger.LogMessage($"The first startup args: {startupParameter}.");
            string parameterString = startupParameter.ToString();
            // A semicolon anywhere selects the positional format, even one inside an option value.
            if (!parameterString.Contains(";"))
            {
                // Only a '-' at the start or after a space begins an option, so values such as
                // "zh-CHS" keep their dashes.
                string[] array = (from s in Regex.Split(parameterString, "(?:^| )-")
                    where !string.IsNullOrEmpty(s)
                    select s).ToArray();
                foreach (string parameter in array)
                {
                    // Each option must split into exactly a name and one value. "task All" passes,
                    // while "task" alone or "path C:\My Files" is skipped.
                    string[] splitedParameter = (from s in parameter.Split(' ')
                        where !string.IsNullOrEmpty(s)
                        select s).ToArray();
                    if (splitedParameter.Length != 2)
                    {
                        continue;
                    }

                    // Names match case-insensitively and have aliases such as do/task and
                    // lang/language. Any other name is ignored.
                    switch (splitedParameter.First().ToLowerInvariant())
                    {
                        case "do":
                        case "task":
                        {
                            RequestedTask requestedTask;
                            task = (Enum.TryParse<RequestedTask>(splitedParameter[1], ignoreCase: true, out requestedTask)
                                ? requestedTask
                                : task);
                            break;
                        }
                        case "type":
                        case "startuptype":
                        {
                            StartupType parsedStartupType;
                            startupType = (Enum.TryParse<StartupType>(splitedParameter[1], ignoreCase: true, out parsedStartupType)
                                ? parsedStartupType
                                : startupType);
                            break;
                        }
                        case "lang":
                        case "language":
                            // For example, "zh-CHS" becomes "zh_chs".
                            language = splitedParameter[1].ToLowerInvariant().Replace("-", "_");
                            break;
                        case "context":
                            // The value arrives as Base64-encoded UTF-8, so "QzpcQXBw" decodes to
                            // "C:\App". Malformed Base64 throws FormatException out of the
                            // constructor.
                            context = Encoding.UTF8.GetString(Convert.FromBase64String(splitedParameter[1]));
                            break;
                        case "key":
                        case "collectorkey":
                            collectorKey = splitedParameter[1];
                            break;
                        case "version":
                            // A value that fails to parse leaves version null, because
                            // Version.TryParse writes null on failure.
                            Version.TryParse(splitedParameter[1], out version);
                            break;
                        case "ismanual":
                            bool.TryParse(splitedParameter[1], out isManual);
                            break;
                        case "installpath":
                            installPath = Encoding.UTF8.GetString(Convert.FromBase64String(splitedParameter[1]));
                            break;
                        case "configfilename":
                        case "config":
                            configFileName = splitedParameter[1];
                            break;
                    }
                }
            }
            else
            {
                // Splits on ';', space, ',', '.' and '/' and keeps empty entries.
                // "UserStart;zh-CHS;All" gives three fields, and ";;All" still puts All in the
                // task slot.
                string[] parameters = parameterString.Split(new[] { ";", " ", ",", ".", "/" }, StringSplitOptions.None);
                for (int j = 0; j < parameters.Length; j++)
                {
                    // Only fields 0, 1 and 2 are read, in the fixed order startup type, language,
                    // task. Any later fields are ignored.
                    switch (j)
                    {
                        case 0:
                        {
                            StartupType parsedStartupType;
                            startupType = (Enum.TryParse<StartupType>(parameters[0], ignoreCase: true, out parsedStartupType)
                                ? parsedStartupType
                                : startupType);
                            break;
                        }
                        case 1:
                        {
                            language = parameters[1].ToLowerInvariant().Replace("-", "_");
                            // Handles forms without a dash: "zhCHS" lowercases to "zhchs" and
                            // becomes "zh_chs".
                            if (language == "zhchs")
                            {
                                language = "zh_chs";
                            }
                            else if (language == "zhcht")
                            {
                                language = "zh_cht";
                            }

                            break;
                        }
                        case 2:
                        {
                            RequestedTask requestedTask;
                            task = (Enum.TryParse<RequestedTask>(parameters[2], ignoreCase: true, out requestedTask)
                                ? requestedTask
                                : task);
                            break;
                        }
                    }
                }
            }
        }

        Task = task;
        StartupType = startupType;
        Language = language;
        Context = context;
        CollectorKey = collectorKey;
        Version = version;
        IsManual = isManual;
        InstallPath = installPath;
        ConfigFileName = configFileName;
        // Logged as Name=value pairs joined by " & ", unlike the bare ';'-separated values from
        // ToString.
        Logger.LogMessage("The StartupArgs: " + GetProperties() + ".");
    }

    private string GetProperties()
    {
        PropertyInfo[] properties = GetType().GetProperties();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < properties.Length; i++)
        {
            PropertyInfo propertyInfo = properties[i];
            string end = ((i == properties.Length - 1) ? string.Empty : " & ");
            sb.Append($"{propertyInfo.Name}={propertyInfo.GetValue(this, null)}{end}");
        }

        return sb.ToString();
    }
}
