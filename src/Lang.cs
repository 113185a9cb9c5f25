/*
 * Switches the WPF interface language by swapping the first merged resource dictionary, and looks
 * up strings by key in the application resources.
 */
using System;
using System.Windows;

namespace Sytazo.Updater;

internal static class Lang
{
    private static string _language = "en";

    public static string Language
    {
        get => _language;
        // A failed load keeps the current language, because TryToLoadLanguage returns _language in
        // that case.
        set => _language = TryToLoadLanguage(value);
    }

    public static string Get(string key)
    {
        try
        {
            return Application.Current.Resources[key] as string;
        }
        catch (Exception e)
        {
            Logger.LogException(e);
            return key;
        }
    }

    private static string TryToLoadLanguage(string language)
    {
        try
        {
            ResourceDictionary langRD = new ResourceDictionary
            {
                Source = new Uri(
                    "Resources/Languages/" + language.ToLowerInvariant() + ".xaml",
                    UriKind.RelativeOrAbsolute)
            };

            // Replaces slot 0 rather than adding a dictionary, so MergedDictionaries must already
            // hold one there. For example, "zh_CHS" loads Resources/Languages/zh_chs.xaml.
            Application.Current.Resources.MergedDictionaries[0] = langRD;
            return language;
        }
        catch (Exception e)
        {
            Logger.LogException(e);
            return _language;
        }
    }
}
