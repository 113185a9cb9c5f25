/*
 * Starts copies of /bin/sleep under unique names and checks that TryToKillProcesses kills the copy
 * in the target folder and the copy named in the list, while the copy whose name is excluded keeps
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Sytazo.Updater.Tests;

public class ProcessUtilitiesTests
{
    // At most 15 characters, the length of a process name on Linux.
    private static string UniqueName() => "upd" + Guid.NewGuid().ToString("N")[..10];

    private static Process StartCopy(string folder, string name)
    {
        var path = Path.Combine(folder, name);
        // Running a copy under a unique file name gives the process that name, so both matching
        // passes can be tested without touching any other process.
        File.Copy("/bin/sleep", path);
        return Process.Start(path, "60");
    }

    [Fact]
    public void KillsProcessesInTheFolderAndByNameButSparesExcludedNames()
    {
        var folder = UpdateConfigTests.NewFolder();
        var otherFolder = UpdateConfigTests.NewFolder();
        var excludedName = UniqueName();
        var namedName = UniqueName();
        var inFolder = StartCopy(folder, UniqueName());
        var excluded = StartCopy(folder, excludedName);
        var named = StartCopy(otherFolder, namedName);
        try
        {
            // The list holds a name no process has, then a name with a leading space and ".exe",
            // so trimming and extension removal are both needed for the kill.
            ProcessUtilities.TryToKillProcesses(folder, new[] { "Updater", excludedName }, $"{UniqueName()}; {namedName}.exe");

            Assert.True(inFolder.WaitForExit(5000));
            Assert.True(named.WaitForExit(5000));
            Assert.False(excluded.HasExited);
        }
        finally
        {
            // Every process is killed again here, so none outlives a failed assertion.
            foreach (var process in new[] { inFolder, excluded, named })
            {
                process.Kill();
                process.WaitForExit();
            }

            Directory.Delete(folder, true);
            Directory.Delete(otherFolder, true);
        }
    }
}
