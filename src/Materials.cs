/*
 * Hands out one shared Material per MaterialType, loading it from Resources on the first request
 * and keeping it for later calls.
 */
using System.Collections.Generic;
using UnityEngine;

public enum MaterialType { UINormal, UIAdditive, UIPostDraw, Grayscale, GrayscalePost, Sprite }

/// <summary>
/// The shared materials by type, loaded once from "Materials/&lt;type&gt;".
/// </summary>
public static class Materials
{
    static readonly Dictionary<MaterialType, Material> loaded = new Dictionary<MaterialType, Material>();

    public static Material Get(MaterialType _type)
    {
        Material material;
        // A null entry, from a failed load or a destroyed material, is loaded again on the next
        // call.
        if (!loaded.TryGetValue(_type, out material) || material == null)
            loaded[_type] = material = Resources.Load<Material>("Materials/" + _type);
        return material;
    }
}
