/*
 * Runs UpdateEngine.Check and then Install against temporary folders and packages. It records the
 * StateChanged events to check version comparison, a successful zip install, and a failed install.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Sytazo.Updater.Tests;

public class UpdateEngineTests
{
    /// <summary>
    /// The config file is written into folder itself, with the install path in its "install"
    /// subfolder and the package path used as given.
    /// </summary>
    private static UpdateConfig Config(string folder, string oldVersion, string newVersion, string package)
    {
        return UpdateConfigTests.Load(folder,
            $"Path={folder}\nInstallPath={Path.Combine(folder, "install")}\nAutoStart=false\n" +
            $"OldVersion={oldVersion}\nNewVersion={newVersion}\nPackagePath={package}\n");
    }

    private static List<UpdateEventArgs> Install(UpdateConfig config, out bool result)
    {
        var events = new List<UpdateEventArgs>();
        // A named local function lets the same delegate be removed in finally. The event is
        // static, so a handler left attached would record the events of later tests.
        void Handler(object sender, UpdateEventArgs args) => events.Add(args);
        UpdateEngine.StateChanged += Handler;
        try
        {
            // Install is given the result of Check for the same config.
            result = UpdateEngine.Install(UpdateEngine.Check(config), config);
        }
        finally
        {
            UpdateEngine.StateChanged -= Handler;
        }

        return events;
    }

    [Fact]
    public void ZipPackageIsInstalledOverTheOldFiles()
    {
        var folder = UpdateConfigTests.NewFolder();
        var package = Path.Combine(folder, "package.zip");
        using (var archive = ZipFile.Open(package, ZipArchiveMode.Create))
        {
            // The "lib/data.txt" entry checks that folders inside the archive are created under
            // the install path.
            foreach (var (name, text) in new[] { ("app.txt", "new"), ("lib/data.txt", "data") })
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        }

        var config = Config(folder, "1.0", "1.1", package);
        Directory.CreateDirectory(config.InstallPath);
        // An old app.txt already in place shows that the package overwrites existing files.
        File.WriteAllText(Path.Combine(config.InstallPath, "app.txt"), "old");

        var events = Install(config, out var result);

        Assert.True(result);
        Assert.Equal("new", File.ReadAllText(Path.Combine(config.InstallPath, "app.txt")));
        Assert.Equal("data", File.ReadAllText(Path.Combine(config.InstallPath, "lib", "data.txt")));
        Assert.Equal(UpdateState.Updating, events.First().State);
        Assert.Equal(UpdateState.Succeeded, events.Last().State);
        Assert.Equal(100, events.Last().Progress);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void CheckFindsAnUpdateOnlyAboveTheOldVersion()
    {
        var folder = UpdateConfigTests.NewFolder();

        // Equal old and new versions give no update.
        Assert.Equal(UpdateType.None, UpdateEngine.Check(Config(folder, "1.1", "1.1", "package.zip")).UpdateType);

        // "1.0.9" has three parts against two and still counts as lower than "1.1". An empty old
        // version also yields an update.
        foreach (var oldVersion in new[] { "1.0.9", "" })
        {
            var data = UpdateEngine.Check(Config(folder, oldVersion, "1.1", "package.zip"));
            Assert.Equal(UpdateType.Update, data.UpdateType);
            Assert.Equal("1.1", data.NewVersion.ToString());
            // A package path ending in ".zip" is typed as Zip.
            Assert.Equal(PackageType.Zip, data.Package.Type);
        }

        Directory.Delete(folder, true);
    }

    [Fact]
    public void BrokenPackageFailsAndLeavesTheInstallPath()
    {
        var folder = UpdateConfigTests.NewFolder();
        var package = Path.Combine(folder, "package.zip");
        // Plain text under a ".zip" name makes extraction fail.
        File.WriteAllText(package, "not a zip");
        var config = Config(folder, "1.0", "1.1", package);
        Directory.CreateDirectory(config.InstallPath);
        File.WriteAllText(Path.Combine(config.InstallPath, "app.txt"), "old");

        var events = Install(config, out var result);

        Assert.False(result);
        Assert.Equal(UpdateState.Failed, events.Last().State);
        // Only the old file remains, so the failed install leaves no partial files in the install
        // path.
        Assert.Equal(new[] { Path.Combine(config.InstallPath, "app.txt") }, Directory.GetFiles(config.InstallPath));
        Assert.Equal("old", File.ReadAllText(Path.Combine(config.InstallPath, "app.txt")));
        Directory.Delete(folder, true);
    }
}
