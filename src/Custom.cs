/*
 * Holds the application-specific values, and GetCustomUpdateConfig builds from them an
 * UpdateConfig, whose constructor then fills more fields from the registry.
 */
namespace Sytazo.Updater;

internal class Custom
{
    public static string AppName = "EasiNote5";

    public static string AppKey = "YOUR_APP_KEY";

    public static string RegistryKey = "Velsatec\\EasiNote5";

    public static string Processes = "PPTService";

    /// <summary>
    /// When true, GlobalConfig.CreatePromptWindow returns a NewPromptWindow; otherwise it returns a
    /// PromptWindow.
    /// </summary>
    public static bool IsNew = true;

    public static UpdateConfig GetCustomUpdateConfig()
    {
        return new UpdateConfig(AppName, AppKey, RegistryKey)
        {
            Processes = Processes
        };
    }
}
