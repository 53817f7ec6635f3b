// Adapter for ZXing.Net: the Unity build's BarcodeReader.Decode(Color32[], width, height), written
// for this project over ZXing.Net's BarcodeReaderGeneric.
using UnityEngine;

namespace ZXing
{
    public class BarcodeReader : BarcodeReaderGeneric
    {
        /// <summary>Decodes a picture whose rows run bottom to top, as Unity's textures keep them.</summary>
        public Result Decode(Color32[] pixels, int width, int height)
        {
            var rgb = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 3;
                    rgb[i] = p.r; rgb[i + 1] = p.g; rgb[i + 2] = p.b;
                }
            return Decode(new RGBLuminanceSource(rgb, width, height, RGBLuminanceSource.BitmapFormat.RGB24));
        }
    }
}
