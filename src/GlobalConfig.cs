/*
 * Central names and paths for the updater: fixed file and folder names, the choice of prompt
 * window, and paths under the current user's roaming AppData. Each path property caches its
 * combined string in a private field on first read. The folder properties also create their
 * directory whenever it is missing. UpdateFiles lists the updater's own executable next to its
 * libraries and config file, so it depends on UpdateFile, which reads the main module name of the
 * running process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Sytazo.Updater.Views;

namespace Sytazo.Updater;

internal static class GlobalConfig
{
    public static string UpdateService => "EasiUpdate";

    public static string UpdateFolder => "EasiUpdate";

    /// <summary>
    /// Nested path, so logs go to AppData\Velsatec\EasiUpdate while the update folder is
    /// AppData\EasiUpdate.
    /// </summary>
    public static string LogFolder => @"Velsatec\EasiUpdate";

    public static string BackupFolder => "Backup";

    public static string LogFile => "Log.txt";

    public static string UpdateLibFile => "LibEasiUpdate.dll";

    public static string BeforeBatFile => "BeforeUpdate.bat";

    public static string AfterBatFile => "AfterUpdate.bat";
    
    public static string UpdateTestFile => "UpdateTest.txt";

    public static string MsvcpFile => "msvcp120.dll";

    public static string MsvcrFile => "msvcr120.dll";

    public static string MyouFile => "Myou.dll";

    public static string ShowUpdaterMessage => "ShowUpdater";

    /// <summary>
    /// The window class is chosen by Custom.IsNew, and both classes get the same state and title,
    /// so callers work only through IPromptWindow.
    /// </summary>
    public static IPromptWindow CreatePromptWindow(UpdateState state, string title)
    {
        if (Custom.IsNew)
        {
            return new NewPromptWindow
            {
                State = state,
                Title = title,
            };
        }
        else
        {
            return new PromptWindow
            {
                State = state,
                Title = title,
            };
        }
    }

    public static IEnumerable<string> UpdateFiles
    {
        get
        {
            // Built anew on each read, so a changed UpdateConfigFile shows up in later reads.
            return new[] { UpdateFile, MyouFile, UpdateLibFile, UpdateConfigFile, MsvcpFile, MsvcrFile };
        }
    }

    public static IEnumerable<string> Dependencies
    {
        get
        {
            // The two runtime libraries, which also appear in UpdateFiles.
            return new[] { MsvcpFile, MsvcrFile };
        }
    }

    private static string _logFolderPath;

    private static string _updateFolderPath;

    private static string _appDataPath;

    private static string _updateFile;

    public static string UpdateFile
    {
        get
        {
            if (string.IsNullOrEmpty(_updateFile))
            {
                // Taken from the running process, so renaming the executable changes this name and
                // UpdaterProcessNames with it.
                _updateFile = Process.GetCurrentProcess().MainModule.ModuleName;
            }
            
            return _updateFile;
        }
    }

    /// <summary>
    /// The updater's own process names, which ending the application's processes spares. Strips
    /// ".exe" to get a process name, e.g. "Updater.exe" becomes "Updater".
    /// </summary>
    public static string[] UpdaterProcessNames => new[] { "Updater", UpdateFile.Replace(".exe", "") };

    public static string AppDataPath
    {
        get
        {
            if (string.IsNullOrEmpty(_appDataPath))
            {
                // ApplicationData is the current user's roaming AppData folder.
                _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }

            return _appDataPath;
        }
    }

    public static string UpdateFolderPath
    {
        get
        {
            if (string.IsNullOrEmpty(_updateFolderPath))
            {
                _updateFolderPath = Path.Combine(AppDataPath, UpdateFolder);
            }

            // Checked on every read, not only the first, so a folder deleted after its path was
            // cached is created again.
            if (!Directory.Exists(_updateFolderPath))
            {
                Directory.CreateDirectory(_updateFolderPath);
            }

            return _updateFolderPath;
        }
    }

    public static string LogFolderPath
    {
        get
        {
            if (string.IsNullOrEmpty(_logFolderPath))
            {
                _logFolderPath = Path.Combine(AppDataPath, LogFolder);
            }

            // Same rule as UpdateFolderPath: the cached path is reused, but the folder is created
            // again if it has been removed.
            if (!Directory.Exists(_logFolderPath))
            {
                Directory.CreateDirectory(_logFolderPath);
            }

            return _logFolderPath;
        }
    }

    /// <summary>
    /// Creates the log folder but not the log file itself. Example:
    /// AppData\Velsatec\EasiUpdate\Log.txt.
    /// </summary>
    public static string LogFilePath => Path.Combine(LogFolderPath, LogFile);

    /// <summary>
    /// StartupArgs reads this as the default ConfigFileName, which a -config option then replaces.
    /// </summary>
    public static string UpdateConfigFile { get; set; } = "Update.Config";
}
