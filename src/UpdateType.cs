/*
 * Whether a check found nothing to install or an update.
 */
namespace Sytazo.Updater;

internal enum UpdateType
{
    None,
    Update
}
