/*
 * Snaps UI Text font sizes to a per-font list of allowed sizes kept in the inspector. Normalize
 * finds the entry for the text's font, picks the nearest allowed size and turns off best fit so
 * the size stays fixed. The first enabled instance is exposed as a static Instance and clears
 * itself on disable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FontSizeSettings : MonoBehaviour
{
    public Setting[] Settings;

    public static FontSizeSettings Instance { get; private set; }

    public Setting GetSettings(Font _font)
    {
        // Returns the first entry whose font matches, or null when none does.
        return Array.Find(Settings, t => t.Font == _font);
    }

    public void Normalize(Text _text)
    {
        var _settings = GetSettings(_text.font);

        if (_settings == null) return;

        var _size = _text.fontSize;

        var _min = int.MaxValue;

        // The strict comparison keeps the earlier size on ties: size 15 with allowed [12, 14, 16]
        // gives 14, not 16.
        foreach (var _s in _settings.AllowedSizes)
        {
            var _sub = Mathf.Abs(_s - _text.fontSize);

            if (_sub < _min)
            {
                _min = _sub;
                _size = _s;
            }
        }

        // An empty AllowedSizes list leaves the size as it was, but best fit is still turned off.
        _text.fontSize = _size;
        _text.resizeTextForBestFit = false;
    }

    void OnEnable()
    {
        if (Instance == null)
            Instance = this;
    }

    void OnDisable()
    {
        if (Instance == this)
            Instance = null;
    }

    [Serializable]
    public class Setting
    {
        public Font Font;
        public int[] AllowedSizes;
    }
}
