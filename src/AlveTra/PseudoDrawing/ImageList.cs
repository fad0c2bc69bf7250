/*
 * Holds a list of images; Dispose disposes each image and then empties the list, so the same list
 * can be refilled afterwards.
 */
using System;
using System.Collections.Generic;

namespace AlveTra.PseudoDrawing
{
    public class ImageList : IDisposable
    {
        public readonly List<Image> Images = new List<Image>();

        public Color TransparentColor { get; set; }

        public void Dispose()
        {
            foreach (Image image in Images)
            {
                image.Dispose();
            }
            Images.Clear();
        }
    }
}
