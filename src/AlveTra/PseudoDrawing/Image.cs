/*
 * Wraps a SkiaSharp bitmap and exposes its size; disposing the image disposes that bitmap, which
 * must not be used afterwards.
 */
using System;
using SkiaSharp;

namespace AlveTra.PseudoDrawing
{
    public class Image : IDisposable
    {
        internal SKBitmap mBitmap;

        internal Image(SKBitmap bitmap)
        {
            mBitmap = bitmap;
        }

        public int Width { get { return mBitmap.Width; } }
        public int Height { get { return mBitmap.Height; } }

        public void Dispose()
        {
            mBitmap.Dispose();
        }
    }
}
