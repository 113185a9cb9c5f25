/*
 * Runs the updater's startup: it checks the command-line arguments, builds the update config (from
 * a file or a custom fallback, plus an optional test version from the desktop), and sets up
 * exception reporting before anything else runs. A named mutex keyed by the app key lets only one
 * updater do update work at a time. A second instance either still performs a restart task or
 * sends the first instance a show message over a named pipe and exits. The first instance keeps
 * the mutex until OnExit releases it, then runs either the restart task or the update engine.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Sytazo.Updater;

public partial class App
{
    /// <summary>
    /// Set only after startup reaches the mutex step, so it stays null when startup fails earlier
    /// or arguments are empty.
    /// </summary>
    private Mutex _mutex;
        
    public void ReleaseMutex()
    {
        // Disposing and then nulling makes repeated calls harmless, for example an explicit call
        // followed by the one in OnExit.
        _mutex?.Dispose();
        _mutex = null;
    }
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // current domain exception handler
        var mainUnhandledExceptionHandler = new UnhandledExceptionEventHandler((_, arg) =>
        {
            Logger.LogMessage(arg.ExceptionObject.ToString());
            MyouCollector.PostException(arg);
        });

        // Registered before any other startup step, so a crash in config loading or argument
        // parsing is still logged and posted.
        AppDomain.CurrentDomain.UnhandledException += mainUnhandledExceptionHandler;

        StartupArgs startupArgs = null;
        
        // empty args, show failed tips and shutdown directly
        if (!e.Args.Any())
        {
            // This path runs before the log file is cleared at the next step, so the previous log
            // is kept.
            Logger.LogEmptyLine();
            Logger.LogMessage("Updater started.");
            Logger.LogMessage("Empty startup event args.");

            MyouCollector.PostException(new ArgumentException("Empty startup event args"));
            
            ShowFailedTipsThenShutdown();
            return;
        }

        Logger.TryToClearLogFile();

        Watcher.Start();
        Logger.LogEmptyLine();
        Logger.LogMessage("Updater started.");

        try
        {
            // args
            startupArgs = new StartupArgs(e);
            GlobalApi.StartupArgs = startupArgs;

            GlobalConfig.UpdateConfigFile = startupArgs.ConfigFileName;
            Logger.LogMessage("Config file name: " + GlobalConfig.UpdateConfigFile);

            // config
            var config = LoadConfig();
            GlobalApi.UpdateConfig = config;

            // set fields with args
            if (startupArgs.Version != null && startupArgs.Version != new Version())
            {
                // Only a non-null version other than 0.0 counts; for AppName "Foo" and version
                // 1.2.3, InstallPath becomes config.Path combined with "Foo_1.2.3".
                config.OldVersion = startupArgs.Version.ToString();
                config.InstallPath = System.IO.Path.Combine(config.Path, $"{config.AppName}_{startupArgs.Version}");
            }

            if (!string.IsNullOrEmpty(startupArgs.InstallPath))
            {
                // An explicit install path argument wins over the version-derived path set just
                // above.
                config.InstallPath = startupArgs.InstallPath;
            }

            // log
            Logger.LogMessage(config.ToString());

            // lang
            Lang.Language = startupArgs.Language;

            // preliminary conditions
            if (string.IsNullOrEmpty(config.AppKey))
            {
                // The app key is required because it names both the mutex and the pipe used below.
                Logger.LogMessage("Error config: empty app key.");
                ShowFailedTipsThenShutdown();
                return;
            }

            // Myou
            var updaterLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var updaterFileVersion = string.Empty;
            if (updaterLocation != null)
                updaterFileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(updaterLocation).FileVersion;

            // The collector key falls back to the app key when no collector key argument was
            // given.
            var collectorKey = string.IsNullOrEmpty(startupArgs.CollectorKey)
                ? config.AppKey
                : startupArgs.CollectorKey;

            // The argument context is prefixed as-is, so a context of "a=1;" yields
            // "a=1;version=...;updaterVersion=...".
            var context = $"{startupArgs.Context}version={config.OldVersion};updaterVersion={updaterFileVersion}";

            Logger.LogMessage("To initialize MyouCollector...");
            MyouCollector.Initialize(config.AppName, config.OldVersion, collectorKey, context);
            Logger.LogMessage("MyouCollector initialized.");

            // Requests initial ownership; createNewResult is false when another process already
            // created a mutex with this name.
            _mutex = new Mutex(true, config.AppKey, out var createNewResult);
            if (!createNewResult)
            {
                Logger.LogMessage("A same updater is running.");

                if (startupArgs.Task == RequestedTask.Restart)
                {
                    Logger.LogMessage("Still run this updater because of RequestedTask.Restart.");
                    // A restart does not conflict with the running instance, because the restart
                    // task kills updater processes itself.
                    DoRestartTaskThenShutdown(config);
                }
                else
                {
                    try
                    {
                        Logger.LogMessage("To message to the same updater.");

                        // Only a normal startup asks the running updater to show itself; other
                        // startup types exit without messaging.
                        if (startupArgs.StartupType == StartupType.Normal)
                            using (var client = new NamedPipeClient(config.AppKey))
                                client.SendMessage(GlobalConfig.ShowUpdaterMessage);

                        Logger.LogMessage("Has messaged the same updater.");
                    }
                    catch (Exception exception)
                    {
                        Logger.LogMessage("Failed to message to the same updater: " + exception.Message);
                        MyouCollector.PostException(exception);
                    }

                    Logger.LogMessage("To shutdown myself.");

                    Shutdown();
                }
            }
            else
            {
                // the first updater is running

                // args task
                if (startupArgs.Task == RequestedTask.Restart)
                {
                    DoRestartTaskThenShutdown(config);
                    return;
                }
                // The first instance keeps holding the mutex while the engine runs.
                UpdateEngine.Run(startupArgs, config);
            }
        }
        catch (Exception exception)
        {
            MyouCollector.PostException(exception);
                
            // The property pattern is false when argument parsing threw and startupArgs is still
            // null, so that case shuts down without a prompt.
            if (startupArgs is {StartupType: StartupType.Normal})
            {
                ShowFailedTipsThenShutdown();
            }
            else
            {
                Shutdown();
            }
        }
    }

    // Restart, kill all related processes and then restart
    private void DoRestartTaskThenShutdown(UpdateConfig config)
    {
        // Shown non-modally, so the waiting window stays up while processes are killed.
        ShowWaitingTips();

        Logger.LogMessage("To kill processes...");

        string[] updaterProcessNames = GlobalConfig.UpdaterProcessNames;
        
        ProcessUtilities.TryToKillProcesses(config.Path, updaterProcessNames, config.Processes);
        ProcessUtilities.TryToKillProcesses(config.Path, updaterProcessNames, config.Processes);

        Logger.LogMessage("To restart...");
        // Uses the config's AppExePath after the kill passes.
        GlobalUtilities.StartProcessViaExplorer(config.AppExePath);

        Logger.LogMessage("Task Finished.");

        Shutdown();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The collector buffer is written before base.OnExit, and the mutex is released last.
        MyouCollector.SaveBufferToCacheFile("Update_Close");
        base.OnExit(e);

        ReleaseMutex();
    }

    private void ShowFailedTipsThenShutdown()
    {
        var prompt = GlobalConfig.CreatePromptWindow(UpdateState.Failed, Lang.Get("Title"));
        // ShowDialog blocks until the prompt closes, so shutdown waits for the user.
        prompt.ShowDialog();

        Shutdown();
    }
        
    private void ShowWaitingTips()
    {
        var prompt = GlobalConfig.CreatePromptWindow(UpdateState.Waiting, Lang.Get("Title"));
        prompt.Show();
    }

    private static UpdateConfig LoadConfig()
    {
        var configFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GlobalConfig.UpdateConfigFile);

        UpdateConfig config;

        // A missing or zero-length file falls back to the custom config, not the file parser.
        if (!System.IO.File.Exists(configFile) || new System.IO.FileInfo(configFile).Length == 0)
        {
            config = Custom.GetCustomUpdateConfig();
        }
        else
        {
            config = new UpdateConfig(configFile);
        }

        // Applied to either config source, so a desktop test file can override OldVersion in both
        // cases.
        TryToLoadTestConfig(config);

        return config;
    }

    private static void TryToLoadTestConfig(UpdateConfig config)
    {
        try
        {
            var testFile = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                GlobalConfig.UpdateTestFile);

            if (!System.IO.File.Exists(testFile)) return;

            if (config == null) return;

            // Version.Parse throws on malformed text; the catch below logs it and leaves
            // OldVersion unchanged.
            var version = Version.Parse(System.IO.File.ReadAllText(testFile)).ToString();

            config.OldVersion = version;
            Logger.LogMessage("Test version loaded: " + version);
        }
        catch (Exception e)
        {
            Logger.LogMessage("Failed to load test version: " + e.Message);
        }
    }
}
