/*
 * One language's strings, read once from its text asset when a Locale is built; LocaleManager
 * holds the current Locale, which callers replace to change language.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocaleManager
{
    public static readonly LocaleManager Instance = new LocaleManager();

    public Locale locale = new Locale("en");
}

public class Locale
{
    private Dictionary<string, string> m_strings = new Dictionary<string, string>();

    // Reads the language's KEY=Value lines from its text asset, locale_<code>; with no asset,
    // every key stands for itself.
    public Locale(string languageCode)
    {
        LanguageCode = languageCode;
        TextAsset asset = AssetManager.LoadAsset<TextAsset>("locale_" + languageCode);
        if (asset == null)
            return;
        foreach (string line in asset.text.Split('\n'))
        {
            int split = line.IndexOf('=');
            // split > 0 skips lines without '=' or starting with it; "A=b=c" gives key "A" and
            // value "b=c", and a repeated key keeps its last value.
            if (split > 0)
                m_strings[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r');
        }
        AssetManager.UnloadAsset(asset);
    }

    public string LanguageCode { get; private set; }

    public string GetLocalisedString(string key)
    {
        string value;
        return m_strings.TryGetValue(key, out value) ? value : key;
    }

    public string Localise(string key)
    {
        return GetLocalisedString(key);
    }
}
