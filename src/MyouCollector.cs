using System;
using System.Collections.Generic;
using System.IO;

namespace Sytazo.Updater;

/// <summary>
/// Buffers the exceptions the updater meets and saves them to a cache file in the update folder.
/// Uploading that cache is the collector service's work, outside this program.
/// </summary>
internal static class MyouCollector
{
    private static readonly object Locker = new object();

    private static readonly List<string> Buffer = new List<string>();

    private static string _appName;

    private static string _version;

    private static string _key;

    private static string _context;

    public static void Initialize(string appName, string version, string key, string context)
    {
        lock (Locker)
        {
            _appName = appName;
            _version = version;
            _key = key;
            _context = context;
        }
    }

    public static void PostException(UnhandledExceptionEventArgs args)
    {
        PostException(args.ExceptionObject as Exception ?? new Exception(Convert.ToString(args.ExceptionObject)));
    }

    /// <summary>
    /// Adds one tab-separated record: time, the initialized values, the exception's type and its
    /// message on one line. Works before Initialize too, with empty values.
    /// </summary>
    public static void PostException(Exception exception)
    {
        lock (Locker)
        {
            var message = exception.Message.Replace("\r", " ").Replace("\n", " ");
            Buffer.Add(string.Join("\t", DateTime.Now.ToString("O"), _appName, _version, _key, _context,
                exception.GetType().FullName, message));
        }
    }

    /// <summary>
    /// Appends the buffered records to GlobalConfig.UpdateFolderPath\name and empties the buffer.
    /// A failed write is logged and the records stay buffered.
    /// </summary>
    public static void SaveBufferToCacheFile(string name)
    {
        lock (Locker)
        {
            try
            {
                File.AppendAllLines(Path.Combine(GlobalConfig.UpdateFolderPath, name), Buffer);
                Buffer.Clear();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
    }
}
