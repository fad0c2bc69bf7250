/*
 * Holds a colour as one packed 32-bit ARGB int, with alpha in the top byte and blue in the bottom.
 * Each factory and named property builds a new instance, and equality and hashing compare only the
 * packed value, so two separately made reds are equal. The channel getters unpack by shifting, and
 * GetBrightness works from those channels.
 */
using System;

namespace AlveTra.PseudoDrawing
{
    /// <summary>An ARGB colour; a class, so that callers may pass null for "no colour".</summary>
    public class Color
    {
        /// <summary>
        /// Negative whenever alpha is 128 or more, since alpha fills the sign bit.
        /// </summary>
        private readonly int mArgb;

        private Color(int argb)
        {
            mArgb = argb;
        }

        /// <summary>
        /// The arithmetic shift copies the sign bit in, but the byte cast keeps only the low eight
        /// bits, so an alpha of 255 still reads as 255.
        /// </summary>
        public byte A { get { return (byte)(mArgb >> 24); } }
        public byte R { get { return (byte)(mArgb >> 16); } }
        public byte G { get { return (byte)(mArgb >> 8); } }
        public byte B { get { return (byte)mArgb; } }

        public int ToArgb()
        {
            return mArgb;
        }

        public static Color FromArgb(int argb)
        {
            return new Color(argb);
        }

        public static Color FromArgb(int alpha, int red, int green, int blue)
        {
            // Each channel is masked to its low byte first, so out-of-range input wraps instead of
            // spilling into a neighbour: an alpha of 300 is stored as 44, and -1 as 255.
            return new Color((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | (blue & 255));
        }

        public static Color FromArgb(int red, int green, int blue)
        {
            return FromArgb(255, red, green, blue);
        }

        public static Color FromArgb(int alpha, Color baseColor)
        {
            // Keeps baseColor's RGB channels and replaces only its alpha; a null baseColor throws
            // NullReferenceException.
            return FromArgb(alpha, baseColor.R, baseColor.G, baseColor.B);
        }

        /// <summary>HSL lightness, 0 to 1.</summary>
        public float GetBrightness()
        {
            // Averages the largest and smallest channels over 0 to 1: pure red gives (255 + 0) /
            // 510 = 0.5, white gives 1 and black 0.
            return (Math.Max(R, Math.Max(G, B)) + Math.Min(R, Math.Min(G, B))) / 510f;
        }

        public static bool operator ==(Color a, Color b)
        {
            // Two nulls are equal and a null never equals an instance; otherwise Equals compares
            // the packed values.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && ((Color)obj).mArgb == mArgb;
        }

        public override int GetHashCode()
        {
            // Equal colours share a packed value, so the value itself is a consistent hash.
            return mArgb;
        }

        /// <summary>
        /// Alpha is zero here; the other constants set the top bit, so their uint literals exceed
        /// int's range and need unchecked to convert.
        /// </summary>
        public static Color Transparent { get { return FromArgb(0x00FFFFFF); } }
        public static Color Aqua { get { return FromArgb(unchecked((int)0xFF00FFFF)); } }
        public static Color Black { get { return FromArgb(unchecked((int)0xFF000000)); } }
        public static Color Blue { get { return FromArgb(unchecked((int)0xFF0000FF)); } }
        public static Color Brown { get { return FromArgb(unchecked((int)0xFFA52A2A)); } }
        public static Color CornflowerBlue { get { return FromArgb(unchecked((int)0xFF6495ED)); } }
        public static Color DarkGray { get { return FromArgb(unchecked((int)0xFFA9A9A9)); } }
        public static Color DarkGreen { get { return FromArgb(unchecked((int)0xFF006400)); } }
        public static Color DarkSlateGray { get { return FromArgb(unchecked((int)0xFF2F4F4F)); } }
        public static Color DimGray { get { return FromArgb(unchecked((int)0xFF696969)); } }
        public static Color Fuchsia { get { return FromArgb(unchecked((int)0xFFFF00FF)); } }
        public static Color Gainsboro { get { return FromArgb(unchecked((int)0xFFDCDCDC)); } }
        public static Color Gray { get { return FromArgb(unchecked((int)0xFF808080)); } }
        public static Color Green { get { return FromArgb(unchecked((int)0xFF008000)); } }
        public static Color Lavender { get { return FromArgb(unchecked((int)0xFFE6E6FA)); } }
        public static Color LightCyan { get { return FromArgb(unchecked((int)0xFFE0FFFF)); } }
        public static Color LightGray { get { return FromArgb(unchecked((int)0xFFD3D3D3)); } }
        public static Color LightPink { get { return FromArgb(unchecked((int)0xFFFFB6C1)); } }
        public static Color Lime { get { return FromArgb(unchecked((int)0xFF00FF00)); } }
        public static Color Maroon { get { return FromArgb(unchecked((int)0xFF800000)); } }
        public static Color Navy { get { return FromArgb(unchecked((int)0xFF000080)); } }
        public static Color Olive { get { return FromArgb(unchecked((int)0xFF808000)); } }
        public static Color Pink { get { return FromArgb(unchecked((int)0xFFFFC0CB)); } }
        public static Color Purple { get { return FromArgb(unchecked((int)0xFF800080)); } }
        public static Color Red { get { return FromArgb(unchecked((int)0xFFFF0000)); } }
        public static Color Silver { get { return FromArgb(unchecked((int)0xFFC0C0C0)); } }
        public static Color Teal { get { return FromArgb(unchecked((int)0xFF008080)); } }
        public static Color White { get { return FromArgb(unchecked((int)0xFFFFFFFF)); } }
        public static Color WhiteSmoke { get { return FromArgb(unchecked((int)0xFFF5F5F5)); } }
        public static Color Yellow { get { return FromArgb(unchecked((int)0xFFFFFF00)); } }
    }
}
