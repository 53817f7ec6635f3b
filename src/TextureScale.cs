/*
 * Resamples the whole pixel array into a new buffer, then resizes the texture and uploads the
 * result.
 */
using UnityEngine;

/// <summary>
/// Resizes a texture in place.
/// </summary>
public static class TextureScale
{
    /// <summary>Resizes to _width x _height, each new pixel the bilinear blend of the four nearest.</summary>
    public static void Bilinear(Texture2D _tex, int _width, int _height)
    {
        Color[] source = _tex.GetPixels();
        int w = _tex.width, h = _tex.height;
        Color[] result = new Color[_width * _height];

        for (int y = 0; y < _height; y++)
        {
            // Maps corner to corner. Shrinking 5 rows to 3 gives fy 0, 2 and 4, so the first and
            // last rows are kept exactly. A target of one row samples row 0.
            float fy = _height > 1 ? (float)y * (h - 1) / (_height - 1) : 0;
            int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, h - 1);
            for (int x = 0; x < _width; x++)
            {
                float fx = _width > 1 ? (float)x * (w - 1) / (_width - 1) : 0;
                int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, w - 1);
                Color top = Color.Lerp(source[y1 * w + x0], source[y1 * w + x1], fx - x0);
                Color bottom = Color.Lerp(source[y0 * w + x0], source[y0 * w + x1], fx - x0);
                result[y * _width + x] = Color.Lerp(bottom, top, fy - y0);
            }
        }

        // The pixels were read before this call, since Resize leaves the texture's contents
        // undefined.
        _tex.Resize(_width, _height);
        _tex.SetPixels(result);
        _tex.Apply();
    }
}
