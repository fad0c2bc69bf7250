using System.IO;
using SkiaSharp;

namespace AlveTra.PseudoDrawing
{
    /// <summary>A transparent ARGB bitmap to draw on through Graphics.FromImage.</summary>
    public class Bitmap : Image
    {
        public Bitmap(int width, int height) : base(new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul))
        {
            mBitmap.Erase(SKColors.Transparent);
        }

        /// <summary>Writes the bitmap as a PNG file.</summary>
        public void Save(string filename)
        {
            using (FileStream stream = File.Create(filename))
            {
                mBitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
            }
        }
    }
}
