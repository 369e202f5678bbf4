/*
 * GUI helpers for Unity sprites: drawing a sprite at a point or fitted into a rectangle, finding
 * its UV rectangle and pixel size, and finding the opaque bounds of a texture. For sprites that
 * are unpacked or rectangle-packed, UVs come from the texture rect; for tightly packed sprites
 * they come from the bounds of the sprite's mesh UVs.
 */
using System;
using System.Linq;
using Candlelight;
using UnityEngine;

public static class SpriteTools {
    public static void Draw(this Sprite _spriteIndex, float x, float y, float image_xscale, float image_yscale) {
        if (_spriteIndex == null)
            return;

        x -= (_spriteIndex.pivot.x + _spriteIndex.rect.x - _spriteIndex.textureRect.x) * image_xscale;
        y -= (_spriteIndex.pivot.y + _spriteIndex.textureRectOffset.y - _spriteIndex.rect.height) * image_yscale;

        Rect rect = new Rect(x, y, _spriteIndex.textureRect.width * image_xscale, _spriteIndex.textureRect.height * image_yscale);

        Texture texture = _spriteIndex.texture;

        // The UVs are the texture rect divided by the texture size. For example, a 64×32 region at
        // (128, 0) in a 256×256 texture gives (0.5, 0, 0.25, 0.125).
        Rect uvs = new Rect(
            _spriteIndex.textureRect.x / texture.width,
            _spriteIndex.textureRect.y / texture.height,
            _spriteIndex.textureRect.width / texture.width,
            _spriteIndex.textureRect.height / texture.height
            );

        GUI.DrawTextureWithTexCoords(rect, texture, uvs);
    }

    public static void Draw(this Sprite _spriteIndex, Rect _rect) {
        if (_spriteIndex == null)
            return;

        Texture texture = _spriteIndex.texture;
        Rect uvs = _spriteIndex.UVs();

        float aspect = 1;
        if (_spriteIndex.packed == false || _spriteIndex.packingMode == SpritePackingMode.Rectangle) {
            aspect = _spriteIndex.textureRect.width / _spriteIndex.textureRect.height;
        }
        else {
            aspect = (uvs.width * texture.width) / (uvs.height * texture.height);
        }
        // Fits the sprite inside _rect, keeps its aspect and centres it. In a 100×100 area, aspect
        // 2 first gives width 200, which is too wide, so the sprite becomes 100×50; aspect 0.5
        // stays 50×100.
        Rect rect = new Rect(_rect);
        rect.width = _rect.height * aspect;
        if (_rect.width <= rect.width) {
            rect.width = _rect.width;
            rect.height = rect.width / aspect;
        }
        rect.center = _rect.center;

        GUI.DrawTextureWithTexCoords(rect, texture, uvs);
    }

    public static Rect UVs(this Sprite _spriteIndex) {
        if (_spriteIndex == null)
            return default(Rect);

        Rect uvs;
        if (_spriteIndex.packed == false || _spriteIndex.packingMode == SpritePackingMode.Rectangle) {
            Texture2D texture = _spriteIndex.texture;
            uvs = new Rect(
                _spriteIndex.textureRect.x / texture.width,
                _spriteIndex.textureRect.y / texture.height,
                _spriteIndex.textureRect.width / texture.width,
                _spriteIndex.textureRect.height / texture.height
            );
        }
        else {
            // Starting at xMin 1 and xMax 0 (the same for y) lets the first min/max step take any
            // UV between 0 and 1. With no UVs, this inverted rect is returned.
            uvs = new Rect(1f, 1f, -1f, -1f);
            for (int i = _spriteIndex.uv.Length - 1; i >= 0; i--) {
                Vector2 _uv = _spriteIndex.uv[i];
                uvs.xMin = Mathf.Min(uvs.xMin, _uv.x);
                uvs.xMax = Mathf.Max(uvs.xMax, _uv.x);
                uvs.yMin = Mathf.Min(uvs.yMin, _uv.y);
                uvs.yMax = Mathf.Max(uvs.yMax, _uv.y);
            }
        }

        return uvs;
    }

    public static Rect UVs(this Sprite _spriteIndex, Vector2 _pixelOffset) {
        Rect uvs;
        if (_spriteIndex.packed == false || _spriteIndex.packingMode == SpritePackingMode.Rectangle) {
            Texture2D texture = _spriteIndex.texture;
            // Insets the region by _pixelOffset on every side before normalising, so an offset of
            // (1, 1) drops a one-pixel border.
            uvs = new Rect(
                (_spriteIndex.textureRect.x + _pixelOffset.x) / texture.width,
                (_spriteIndex.textureRect.y + _pixelOffset.y) / texture.height,
                (_spriteIndex.textureRect.width - _pixelOffset.x * 2) / texture.width,
                (_spriteIndex.textureRect.height - _pixelOffset.y * 2) / texture.height
            );
        }
        else {
            uvs = new Rect(1f, 1f, -1f, -1f);
            for (int i = _spriteIndex.uv.Length - 1; i >= 0; i--) {
                Vector2 _uv = _spriteIndex.uv[i];
                uvs.xMin = Mathf.Min(uvs.xMin, _uv.x);
                uvs.xMax = Mathf.Max(uvs.xMax, _uv.x);
                uvs.yMin = Mathf.Min(uvs.yMin, _uv.y);
                uvs.yMax = Mathf.Max(uvs.yMax, _uv.y);
            }
            uvs.xMin += _pixelOffset.x;
            uvs.yMin += _pixelOffset.y;
            uvs.xMax -= _pixelOffset.x;
            uvs.yMax -= _pixelOffset.y;
        }

        return uvs;
    }

    public static Rect FindTrimRect(this Texture2D _tex) {
        int w = _tex.width;
        int h = _tex.height;

        int minX = w - 1;
        int maxX = 0;
        int minY = h - 1;
        int maxY = 0;

        Texture2D tex = _tex.GetReadableCopy();
        Color[] pix = tex.GetPixels();
        for (int i = pix.Length - 1; i >= 0; i--) {
            // GetPixels returns the pixels row by row, so index i is column i % w and row i / w. A
            // pixel counts when its alpha is above 0.008.
            int x = i % w;
            int y = i / w;
            if (pix[i].a <= 0.008f)
                continue;

            minX = Math.Min(x, minX);
            maxX = Math.Max(x, maxX);
            minY = Math.Min(y, minY);
            maxY = Math.Max(y, maxY);
        }

        UnityEngine.Object.DestroyImmediate(tex, true);

        // If no pixel counts, the bounds keep their starting values, which gives width 2 - w and
        // height 2 - h; for example, -62 for a 64-pixel side.
        return new Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
    }

    public static Vector2 Size(this Sprite _sprite) {
        // For tightly packed sprites, the size is the UV extent multiplied by the texture size in
        // pixels.
        if (_sprite.packed == false || _sprite.packingMode == SpritePackingMode.Rectangle) {
            return _sprite.textureRect.size;
        }

        Rect uvs = _sprite.UVs();
        return new Vector2(uvs.width * _sprite.texture.width, uvs.height * _sprite.texture.height);
    }
}
