using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows;

namespace Sytazo.Updater;

/// <summary>
/// The update task: checks the version that the application wrote into the config, installs its
/// package and reports each step through StateChanged.
/// </summary>
internal static class UpdateEngine
{
    public static event EventHandler<UpdateEventArgs> StateChanged;

    /// <summary>
    /// Runs on the UI thread. The check and the install run on a foreground worker, so closing the
    /// window does not cut an install short; the pipe and the worker marshal to the UI thread.
    /// </summary>
    public static void Run(StartupArgs startupArgs, UpdateConfig config)
    {
        var window = GlobalConfig.CreatePromptWindow(UpdateState.Checking, Lang.Get("Title"));
        var dispatcher = Application.Current.Dispatcher;
        if (startupArgs.StartupType == StartupType.Normal)
        {
            window.Show();
        }

        NamedPipeServer.MessageReceived += message =>
        {
            Logger.LogMessage("Pipe message received: " + message);
            if (message == GlobalConfig.ShowUpdaterMessage)
            {
                dispatcher.BeginInvoke(new Action(window.Show));
            }
        };
        NamedPipeServer.Run(config.AppKey);

        StateChanged += (_, args) => dispatcher.BeginInvoke(new Action(() =>
        {
            window.State = args.State;
            window.Progress = args.Progress;
        }));

        new Thread(() =>
        {
            var data = Check(config);
            if (data.UpdateType == UpdateType.Update)
            {
                Install(data, config);
            }
            else
            {
                OnStateChanged(UpdateState.Latest);
            }

            // A visible window stays with the result until the user closes it.
            dispatcher.BeginInvoke(new Action(() =>
            {
                if (!window.IsVisible)
                {
                    Application.Current.Shutdown();
                }
            }));
        }).Start();
    }

    /// <summary>
    /// An update where NewVersion is above OldVersion; an empty or unparsable OldVersion counts as
    /// older. An ".exe" package is run, any other is extracted as a zip.
    /// </summary>
    public static UpdateData Check(UpdateConfig config)
    {
        Logger.LogMessage($"Checking: old version {config.OldVersion}, new version {config.NewVersion}.");
        if (!Version.TryParse(config.NewVersion, out var newVersion)
            || Version.TryParse(config.OldVersion, out var oldVersion) && newVersion <= oldVersion)
        {
            Logger.LogMessage("No update.");
            return new UpdateData(UpdateType.None);
        }

        var type = string.Equals(Path.GetExtension(config.PackagePath), ".exe", StringComparison.OrdinalIgnoreCase)
            ? PackageType.Exe
            : PackageType.Zip;
        Logger.LogMessage($"Update to {newVersion}: {type} package {config.PackagePath}.");
        return new UpdateData(UpdateType.Update, newVersion, new UpdatePackage(type, config.PackagePath));
    }

    /// <summary>
    /// Ends the application's processes, installs the package and, where AutoStart is "true",
    /// starts the application again. A failure is logged, posted and reported as Failed.
    /// </summary>
    public static bool Install(UpdateData data, UpdateConfig config)
    {
        try
        {
            OnStateChanged(UpdateState.Updating);

            ProcessUtilities.TryToKillProcesses(config.Path, GlobalConfig.UpdaterProcessNames, config.Processes);

            if (data.Package.Type == PackageType.Exe)
            {
                RunInstaller(data.Package.Path);
            }
            else
            {
                ExtractZip(data.Package.Path, config.InstallPath);
            }
        }
        catch (Exception e)
        {
            Logger.LogMessage("Install failed.");
            Logger.LogException(e);
            MyouCollector.PostException(e);
            OnStateChanged(UpdateState.Failed);
            return false;
        }

        Logger.LogMessage("Install succeeded.");
        OnStateChanged(UpdateState.Succeeded, 100);

        if (string.Equals(config.AutoStart, "true", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                GlobalUtilities.StartProcessViaExplorer(config.AppExePath);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                MyouCollector.PostException(e);
            }
        }

        return true;
    }

    private static void ExtractZip(string packagePath, string installPath)
    {
        Logger.LogMessage($"Extracting {packagePath} into {installPath}.");
        using var archive = ZipFile.OpenRead(packagePath);
        var entries = archive.Entries;
        for (var i = 0; i < entries.Count; i++)
        {
            var target = Path.Combine(installPath, entries[i].FullName);
            if (string.IsNullOrEmpty(entries[i].Name))
            {
                Directory.CreateDirectory(target);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entries[i].ExtractToFile(target, true);
            }

            OnStateChanged(UpdateState.Updating, (i + 1) * 100.0 / entries.Count);
        }
    }

    private static void RunInstaller(string packagePath)
    {
        Logger.LogMessage("Running installer " + packagePath);
        using var installer = Process.Start(packagePath)
                              ?? throw new InvalidOperationException("The installer did not start: " + packagePath);
        installer.WaitForExit();
        if (installer.ExitCode != 0)
        {
            throw new InvalidOperationException($"The installer exited with code {installer.ExitCode}.");
        }
    }

    private static void OnStateChanged(UpdateState state, double progress = 0)
    {
        StateChanged?.Invoke(null, new UpdateEventArgs(state, progress));
    }
}
