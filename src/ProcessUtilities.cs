/*
 * Ends running processes in two passes: first every process whose executable path lies under a
 * given folder, unless its name is excluded, then every process matched by name from a separated
 * list. Both passes spare the current process. Each process object is disposed after use. A
 * failure on one process is logged and the loop goes on to the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Sytazo.Updater;

internal static class ProcessUtilities
{
    /// <summary>
    /// A kill waits up to three seconds for exit, and the wait's result is ignored, so a process
    /// still running after that is left and the loop moves on.
    /// </summary>
    private const int ExitWaitMilliseconds = 3000;

    /// <summary>
    /// Kills each process whose executable lies inside folder, unless its name is in excludedNames,
    /// then each process named in processes (separated by ',' or ';', with or without ".exe").
    /// The current process is never killed, and a process that can't be read or killed is logged
    /// and skipped.
    /// </summary>
    public static void TryToKillProcesses(string folder, string[] excludedNames, string processes)
    {
        var currentId = Environment.ProcessId;

        if (!string.IsNullOrEmpty(folder))
        {
            // The added separator makes the prefix match whole folder names only: for folder
            // /opt/app, /opt/app/x matches but /opt/app2/x does not. Trimming first keeps a folder
            // given with a trailing separator from ending in two separators.
            var folderPrefix = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar;
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    try
                    {
                        // Reading MainModule can throw for a process that belongs to another user
                        // or has already exited, and the catch turns that into a logged skip. A
                        // null module compares as not true, so it is skipped too.
                        if (process.Id == currentId
                            || excludedNames.Contains(process.ProcessName, StringComparer.OrdinalIgnoreCase)
                            || process.MainModule?.FileName.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase) != true)
                        {
                            continue;
                        }

                        Kill(process);
                    }
                    catch (Exception e)
                    {
                        Logger.LogMessage($"Skipped process {process.Id}: {e.Message}");
                    }
                }
            }
        }

        // A null list becomes empty, and empty entries and surrounding spaces are dropped, so "a;
        // ;b.exe" yields "a" and "b.exe".
        var names = (processes ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var name in names)
        {
            // Process names carry no extension, so "b.exe" and "b.EXE" both become "b" before the
            // lookup.
            var processName = name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? name[..^4] : name;
            foreach (var process in Process.GetProcessesByName(processName))
            {
                using (process)
                {
                    try
                    {
                        if (process.Id != currentId)
                        {
                            Kill(process);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogMessage($"Failed to kill process {processName}: {e.Message}");
                    }
                }
            }
        }
    }

    private static void Kill(Process process)
    {
        Logger.LogMessage($"Killing process {process.ProcessName} ({process.Id}).");
        process.Kill();
        process.WaitForExit(ExitWaitMilliseconds);
    }
}
