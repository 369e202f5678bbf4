using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Languages the game has strings for.
/// </summary>
public enum LanguageCode {
    EN,
    RU,
    JA,
    KO,
    PT
}

/// <summary>
/// The game's texts by key, read from Resources/Languages/&lt;code&gt;; English is the default and
/// the fallback for keys a language lacks. The language chosen is kept in the PlayerPrefs.
/// </summary>
public static class Language {
    private const string Folder = "Languages/";

    private const string PrefsKey = "Language";

    private static Dictionary<string, string> strings;

    private static Dictionary<string, string> fallback;

    private static LanguageCode loaded;

    public static LanguageCode CurrentLanguage {
        get { return (LanguageCode) PlayerPrefs.GetInt(PrefsKey, (int) LanguageCode.EN); }
    }

    public static void SwitchLanguage(LanguageCode _code) {
        PlayerPrefs.SetInt(PrefsKey, (int) _code);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The text for the key, with {0}, {1}… filled from the arguments; the key itself when no
    /// language has it.
    /// </summary>
    public static string Get(string _key, params string[] _args) {
        if (strings == null || loaded != CurrentLanguage) {
            loaded = CurrentLanguage;
            fallback = fallback ?? Read(LanguageCode.EN);
            strings = loaded == LanguageCode.EN ? fallback : Read(loaded);
        }
        if (string.IsNullOrEmpty(_key))
            return string.Empty;
        string text;
        if (!strings.TryGetValue(_key, out text) && !fallback.TryGetValue(_key, out text))
            text = _key;
        return _args != null && _args.Length > 0 ? string.Format(text, _args) : text;
    }

    private static Dictionary<string, string> Read(LanguageCode _code) {
        var result = new Dictionary<string, string>();
        var asset = Resources.Load<TextAsset>(Folder + _code);
        var data = asset != null ? JsonObject.FromJson(asset.text) : null;
        if (data != null)
            foreach (var pair in data)
                result[pair.Key] = Convert.ToString(pair.Value);
        return result;
    }
}
