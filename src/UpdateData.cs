/*
 * Immutable result of an update check: the update type, plus a new version and a package that stay
 * null when not given.
 */
using System;

namespace Sytazo.Updater;

internal class UpdateData
{
    public UpdateType UpdateType { get; }

    public Version NewVersion { get; }

    public UpdatePackage Package { get; }

    public UpdateData(UpdateType type, Version newVersion = null, UpdatePackage package = null)
    {
        UpdateType = type;
        NewVersion = newVersion;
        Package = package;
    }
}
