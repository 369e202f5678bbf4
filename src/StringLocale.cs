using System;

/// <summary>
/// A localization key set in the inspector; reads as its text in the current language.
/// </summary>
[Serializable]
public class StringLocale {
    [LocaleTag]
    public string Tag;

    public StringLocale(string _tag) {
        Tag = _tag;
    }

    public static bool IsAssigned(StringLocale _locale) {
        return _locale != null && !string.IsNullOrEmpty(_locale.Tag);
    }

    public override string ToString() {
        return Language.Get(Tag);
    }

    public static implicit operator StringLocale(string _tag) {
        return new StringLocale(_tag);
    }

    public static implicit operator string(StringLocale _locale) {
        return _locale != null ? _locale.ToString() : string.Empty;
    }
}

/// <summary>
/// Marks a string field as a localization key.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LocaleTagAttribute : Attribute {
}
