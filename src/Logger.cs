using System;
using System.IO;

namespace Sytazo.Updater;

/// <summary>
/// Appends lines to GlobalConfig.LogFilePath. It is called from the pipe and worker threads and
/// inside catch blocks, so writes are locked and a failed write is swallowed.
/// </summary>
internal static class Logger
{
    private static readonly object Locker = new object();

    /// <summary>
    /// Writes the local time and the time since Watcher.Start() before the message.
    /// </summary>
    public static void LogMessage(string message)
    {
        Write($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Watcher.Elapsed:hh\\:mm\\:ss\\.fff}] {message}{Environment.NewLine}");
    }

    public static void LogEmptyLine()
    {
        Write(Environment.NewLine);
    }

    public static void LogException(Exception e)
    {
        LogMessage(e.ToString());
    }

    public static void TryToClearLogFile()
    {
        lock (Locker)
        {
            try
            {
                File.WriteAllText(GlobalConfig.LogFilePath, string.Empty);
            }
            catch (Exception)
            {
                // The log is optional: an updater that can't clear it still runs.
            }
        }
    }

    private static void Write(string text)
    {
        lock (Locker)
        {
            try
            {
                File.AppendAllText(GlobalConfig.LogFilePath, text);
            }
            catch (Exception)
            {
                // Nothing is left to report a failed log write to.
            }
        }
    }
}
