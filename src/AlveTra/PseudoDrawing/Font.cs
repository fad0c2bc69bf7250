/*
 * Describes a font by family name, size, style and unit, and makes its Skia font only when SkFont
 * is first read. Typefaces come from a static cache shared by every Font and keyed on name, bold
 * and italic, so underline or strikeout never trigger a new lookup. Dispose frees only this
 * instance's SKFont; cached typefaces stay.
 */
using System;
using System.Collections.Concurrent;
using SkiaSharp;

namespace AlveTra.PseudoDrawing
{
    /// <summary>A font by family name, size and style; the family is resolved through fontconfig.</summary>
    public class Font : IDisposable
    {
        /// <summary>Typefaces by family and style: fontconfig's lookup is slow, and fonts are made while painting.</summary>
        private static readonly ConcurrentDictionary<(string, bool, bool), SKTypeface> Typefaces = new ConcurrentDictionary<(string, bool, bool), SKTypeface>();

        /// <summary>
        /// Null until SkFont is first read, and again after Dispose; a later read makes a new one.
        /// </summary>
        private SKFont mSkFont;

        public string Name { get; private set; }
        public float Size { get; private set; }
        public FontStyle Style { get; private set; }
        public GraphicsUnit Unit { get; private set; }

        public Font(string familyName, float emSize) : this(familyName, emSize, FontStyle.Regular)
        {
        }

        public Font(string familyName, float emSize, FontStyle style) : this(familyName, emSize, style, GraphicsUnit.Point)
        {
        }

        public Font(string familyName, float emSize, FontStyle style, GraphicsUnit unit)
        {
            Name = familyName;
            Size = emSize;
            Style = style;
            Unit = unit;
        }

        public Font(FontFamily family, float emSize, FontStyle style) : this(family.Name, emSize, style)
        {
        }

        public Font(Font prototype, FontStyle newStyle) : this(prototype.Name, prototype.Size, newStyle, prototype.Unit)
        {
        }

        public bool Bold { get { return (Style & FontStyle.Bold) != 0; } }
        public bool Italic { get { return (Style & FontStyle.Italic) != 0; } }
        public FontFamily FontFamily { get { return new FontFamily(Name); } }

        /// <summary>Line spacing in pixels, rounded up.</summary>
        public int Height { get { return (int)Math.Ceiling(SkFont.Spacing); } }

        /// <summary>Tells fonts apart for caches of measured text.</summary>
        public string CacheKey { get { return Name + "|" + Size + "|" + (int)Style + "|" + (int)Unit; } }

        /// <summary>The Skia font, sized in pixels (a point is 96/72 pixels).</summary>
        internal SKFont SkFont
        {
            get
            {
                if (mSkFont == null)
                {
                    // The lookup is skipped when this name, weight and slant are already cached;
                    // size is not in the key, since the SKFont carries it.
                    SKTypeface face = Typefaces.GetOrAdd((Name, Bold, Italic), key => SKTypeface.FromFamilyName(key.Item1,
                        key.Item2 ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, key.Item3 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright));
                    // Points become pixels at 96 dpi, so a 12-point font is 16 pixels; any unit
                    // other than Pixel is treated as points.
                    mSkFont = new SKFont(face, Unit == GraphicsUnit.Pixel ? Size : Size * 96f / 72f);
                }
                return mSkFont;
            }
        }

        public void Dispose()
        {
            // Clearing the field lets a Font used after Dispose rebuild its SKFont rather than
            // touch a disposed one.
            if (mSkFont != null)
            {
                mSkFont.Dispose();
                mSkFont = null;
            }
        }
    }
}
