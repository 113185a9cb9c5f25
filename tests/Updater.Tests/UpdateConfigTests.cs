/*
 * Checks how UpdateConfig reads key=value lines from an Update.Config file. Also gives the other
 * tests helpers that write such a file and make a fresh temporary folder.
 */
using System;
using System.IO;
using Xunit;

namespace Sytazo.Updater.Tests;

public class UpdateConfigTests
{
    internal static UpdateConfig Load(string folder, string text)
    {
        var file = Path.Combine(folder, "Update.Config");
        File.WriteAllText(file, text);
        return new UpdateConfig(file);
    }

    internal static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "UpdaterTests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void ConfigFileSetsPropertiesThatTheFailedRegistryReadKeeps()
    {
        var folder = NewFolder();

        // The lines check three things: keys match regardless of case, spaces around "=" are
        // trimmed, and a line without "=" is ignored rather than failing the load.
        var config = Load(folder, "appname = Demo\nAppKey=DemoKey\nOldVersion=1.2\nInstallPath=/opt/demo\nIsManual=True\nno value here\n");

        Assert.Equal("Demo", config.AppName);
        Assert.Equal("DemoKey", config.AppKey);
        Assert.True(config.IsManual);
        Assert.Equal("path", config.RegistryPathKey);
        Assert.Equal("1.2", config.OldVersion);
        Assert.Equal("/opt/demo", config.InstallPath);
        // The registry read fails and is logged, while the values from the file are kept and
        // RegistryPathKey keeps "path".
        Assert.Contains(@"Missing registry key HKEY_LOCAL_MACHINE\SOFTWARE\", File.ReadAllText(GlobalConfig.LogFilePath));

        // A value that is not a boolean leaves IsManual false.
        Assert.False(Load(folder, "IsManual=maybe").IsManual);
        Directory.Delete(folder, true);
    }
}
