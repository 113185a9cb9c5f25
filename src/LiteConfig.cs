using System;
using System.Collections.Generic;
using System.IO;

namespace Sytazo.Updater;

/// <summary>
/// A text file of "Name=Value" lines. Each line is split at its first '=' and both sides are
/// trimmed; lines without '=' are skipped. Names match ignoring case.
/// </summary>
internal class LiteConfig
{
    private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public static LiteConfig Load(string file)
    {
        var config = new LiteConfig();
        foreach (var line in File.ReadAllLines(file))
        {
            var index = line.IndexOf('=');
            if (index < 0)
            {
                continue;
            }

            config._values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
        }

        return config;
    }

    /// <summary>
    /// Null where the name is absent.
    /// </summary>
    public string TryGet(string name)
    {
        return _values.TryGetValue(name, out var value) ? value : null;
    }
}
