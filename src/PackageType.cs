/*
 * Names the two formats an update package can come in.
 */
namespace Sytazo.Updater;

internal enum PackageType
{
    Zip,
    Exe
}
