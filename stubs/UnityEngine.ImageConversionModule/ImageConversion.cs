// Stand-in for the Unity engine's image conversion module (UnityEngine.ImageConversionModule.dll),
// not the engine: it decodes for real with StbImageSharp.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>Gives the texture the image's size and pixels; false for bytes that are no image.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            tex.Resize(image.Width, image.Height);
            // The image's rows run from the top, the texture's from the bottom.
            int row = image.Width * 4;
            for (int y = 0; y < image.Height; y++) Buffer.BlockCopy(image.Data, y * row, tex.pixels, (image.Height - 1 - y) * row, row);
            return true;
        }
    }
}
