/*
 * Pairs a package type with its file path; both are fixed at construction.
 */
namespace Sytazo.Updater;

internal class UpdatePackage
{
    public PackageType Type { get; private set; }

    public string Path { get; private set; }

    public UpdatePackage(PackageType type, string path)
    {
        Type = type;
        Path = path;
    }
}
