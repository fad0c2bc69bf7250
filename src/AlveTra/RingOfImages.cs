/*
 * Keeps up to three page-sized bitmaps and hands them out in rotation. GetNextImage advances the
 * ring and creates a slot's bitmap the first time that slot is reached. It records the requesting
 * PageImage as the slot's Owner, replacing the previous owner, and Dispose releases every bitmap
 * created so far.
 */
using System;

namespace AlveTra
{
    public class RingOfImages: IDisposable
    {
        public class RingImage: IDisposable
        {
            public PseudoDrawing.Bitmap Image;

            public PageImage Owner;

            public void Dispose()
            {
                // Image is set to null afterwards, so a second Dispose does nothing.
                if (Image != null) Image.Dispose();
                Image = null;
            }
        }

        /// <summary>
        /// Reading this property advances the ring. CurrentIndex starts at 0, so successive reads
        /// return 1, 2, 0, 1 and so on.
        /// </summary>
        public int NextRoundRobinIndex
        {
            get
            {
                return ++CurrentIndex < MaximumFullPagesStored ? CurrentIndex : CurrentIndex = 0;
            }
        }

        public const int MaximumFullPagesStored = 3;

        public readonly PseudoDrawing.Size PageSize;
        public int CurrentIndex;
        public PageImage Owner;

        private RingImage[] Images = new RingImage[MaximumFullPagesStored];

        public RingOfImages(PseudoDrawing.Size PageSize)
        {
            this.PageSize = PageSize;
        }

        public RingImage GetNextImage(PageImage WhoNeedsIt)
        {
            
            int index = NextRoundRobinIndex;
            if (Images[index] == null) 
            {
                Images[index] = new RingImage();
                Images[index].Image = new PseudoDrawing.Bitmap(PageSize.Width, PageSize.Height);
            }

            Images[index].Owner = WhoNeedsIt;
            return Images[index];
        }

        public void Dispose()
        {
            foreach (RingImage img in Images) 
            {
                if (img !=null) img.Dispose();
            }
        }
    }
}
