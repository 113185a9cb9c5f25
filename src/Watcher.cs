using System;
using System.Diagnostics;

namespace Sytazo.Updater;

/// <summary>
/// Measures how long the updater has run, for the time that Logger writes on each line.
/// </summary>
internal static class Watcher
{
    private static readonly Stopwatch Stopwatch = new Stopwatch();

    public static TimeSpan Elapsed => Stopwatch.Elapsed;

    public static void Start()
    {
        Stopwatch.Restart();
    }
}
