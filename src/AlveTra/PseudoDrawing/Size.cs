/*
 * Holds an integer width and height with value equality, scaling by an integer and an implicit
 * conversion to SizeF.
 */
namespace AlveTra.PseudoDrawing
{
    public struct Size
    {
        public static readonly Size Empty = new Size();

        public int Width { get; set; }
        public int Height { get; set; }

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Both sides must be zero, so a 0x5 size is not empty; Empty is the default value, 0x0.
        /// </summary>
        public bool IsEmpty { get { return Width == 0 && Height == 0; } }

        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        /// <summary>
        /// Both sides are multiplied; for example, 3x4 * 2 gives 6x8.
        /// </summary>
        public static Size operator *(Size s, int m) { return new Size(s.Width * m, s.Height * m); }
        public static implicit operator SizeF(Size s) { return new SizeF(s.Width, s.Height); }
        public override bool Equals(object obj) { return obj is Size && (Size)obj == this; }
        /// <summary>
        /// The hash shifts Height 16 bits before mixing it with Width; equal sizes hash alike.
        /// </summary>
        public override int GetHashCode() { return Width ^ (Height << 16); }
    }
}
