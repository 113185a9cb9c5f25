/*
 * Checks that clearing the log file drops entries written before the clear and keeps entries
 * written after it. GUID suffixes keep other tests' entries from matching.
 */
using System;
using System.IO;
using Xunit;

namespace Sytazo.Updater.Tests;

public class LoggerTests
{
    [Fact]
    public void ClearedLogHoldsOnlyLaterMessages()
    {
        var oldEntry = "old " + Guid.NewGuid();
        var newEntry = "new " + Guid.NewGuid();

        Logger.LogMessage(oldEntry);
        Logger.TryToClearLogFile();
        Logger.LogMessage(newEntry);

        var log = File.ReadAllText(GlobalConfig.LogFilePath);
        Assert.DoesNotContain(oldEntry, log);
        Assert.Contains(newEntry, log);
    }
}
