/*
 * Checks that exceptions posted to MyouCollector are saved under the update folder as one line per
 * exception, in posting order. Each line carries the values given to Initialize, and a second save
 * still leaves only two lines.
 */
using System;
using System.IO;
using Xunit;

// The collector's buffer, the log and UpdateEngine's event are process-wide, so tests run one at a
// time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sytazo.Updater.Tests;

public class MyouCollectorTests
{
    [Fact]
    public void SavedRecordsCarryTheInitializedValuesOnce()
    {
        var name = "Cache_" + Guid.NewGuid().ToString("N");
        var file = Path.Combine(GlobalConfig.UpdateFolderPath, name);
        // Empties what earlier tests posted.
        MyouCollector.SaveBufferToCacheFile(name);
        File.Delete(file);

        MyouCollector.Initialize("Demo", "1.0", "DemoKey", "ch=x;");
        MyouCollector.PostException(new InvalidOperationException("first"));
        // The event-args form is accepted as well, and its ExceptionObject's type and message are
        // what end up in the line.
        MyouCollector.PostException(new UnhandledExceptionEventArgs(new ArgumentException("second"), false));
        MyouCollector.SaveBufferToCacheFile(name);
        MyouCollector.SaveBufferToCacheFile(name);

        var lines = File.ReadAllLines(file);
        File.Delete(file);
        Assert.Equal(2, lines.Length);
        Assert.All(lines, line => Assert.Contains("Demo\t1.0\tDemoKey\tch=x;\t", line));
        Assert.EndsWith("InvalidOperationException\tfirst", lines[0]);
        Assert.EndsWith("ArgumentException\tsecond", lines[1]);
    }
}
