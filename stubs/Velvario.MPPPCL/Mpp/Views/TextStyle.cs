// Stand-in for the maker's project-file library Velvario.MPPPCL: text styles of views and of single items.
using System.Collections.Generic;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A text style of a view: font, colour and cell background. Colours are palette indexes
    /// (0 black .. 15 silver) unless colorRGB, then 0x00BBGGRR.
    /// </summary>
    public class TextStyle
    {
        static readonly int[] Palette = { 0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF,
            0x800000, 0x008000, 0x808000, 0x000080, 0x800080, 0x008080, 0x808080, 0xC0C0C0 };

        public string FontName = "Arial";
        public float FontSize = 8;
        public int color, backColor = 7, backPattern;
        public bool Bold, Italic, Underline, Strike, colorRGB;

        public TextStyle()
        {
        }

        public TextStyle(string fontName, float fontSize, int color, int backColor, int backPattern, bool bold, bool italic, bool underline)
            : this(fontName, fontSize, color, backColor, backPattern, bold, italic, underline, false, false)
        {
        }

        public TextStyle(string fontName, float fontSize, int color, int backColor, int backPattern, bool bold, bool italic, bool underline, bool colorRGB)
            : this(fontName, fontSize, color, backColor, backPattern, bold, italic, underline, false, colorRGB)
        {
        }

        public TextStyle(string fontName, float fontSize, int color, int backColor, int backPattern, bool bold, bool italic, bool underline, bool strike, bool colorRGB)
        {
            FontName = fontName;
            FontSize = fontSize;
            this.color = color;
            this.backColor = backColor;
            this.backPattern = backPattern;
            Bold = bold;
            Italic = italic;
            Underline = underline;
            Strike = strike;
            this.colorRGB = colorRGB;
        }

        /// <summary>
        /// The ARGB of a style colour: a palette index, or with colorRGB an 0x00BBGGRR value (-16777216 is automatic, black).
        /// </summary>
        internal static int ToArgb(int c, bool rgb)
        {
            if (!rgb)
                return unchecked((int)0xFF000000) | (c >= 0 && c < Palette.Length ? Palette[c] : c == 16 || c == 255 ? 0xFFFFFF : 0);
            if (c == -16777216)
                return unchecked((int)0xFF000000);
            return unchecked((int)0xFF000000) | ((c & 0xFF) << 16) | (c & 0xFF00) | ((c >> 16) & 0xFF);
        }

        public MPPFont CellFont
        {
            get { return MPPFont.Get(FontName, FontSize, (Bold ? MPPFontStyle.Bold : 0) | (Italic ? MPPFontStyle.Italic : 0) | (Underline ? MPPFontStyle.Underline : 0) | (Strike ? MPPFontStyle.Strikeout : 0)); }
        }

        public MPPColor CellColor
        {
            get { return MPPColor.FromArgb(ToArgb(color, colorRGB)); }
        }

        /// <summary>The cell's background: its pattern (0 clear, 1 solid, then hatches) drawn in the background colour over white.</summary>
        public MPPBackground CellBackground
        {
            get { return new MPPBackground(MPPColor.FromArgb(ToArgb(7, false)), MPPColor.FromArgb(ToArgb(backColor, colorRGB)), backPattern); }
        }
    }

    /// <summary>
    /// The text style set on one item (task, resource) in one view, per field. isStyleUnset marks a style
    /// summarised over items whose styles differ.
    /// </summary>
    public class TextStyleEx
    {
        public string FontName = "Arial";
        public float FontSize = 8;
        public int color, backColor = 7, backPattern, darkBackColor;
        public bool Bold, Italic, Underline, Strike, colorRGB, isStyleUnset;

        public TextStyleEx(TextStyle s)
        {
            FontName = s.FontName;
            FontSize = s.FontSize;
            color = s.color;
            backColor = s.backColor;
            darkBackColor = s.backColor;
            backPattern = s.backPattern;
            Bold = s.Bold;
            Italic = s.Italic;
            Underline = s.Underline;
            Strike = s.Strike;
            colorRGB = s.colorRGB;
        }

        public TextStyleEx(TextStyleEx s)
        {
            FontName = s.FontName;
            FontSize = s.FontSize;
            color = s.color;
            backColor = s.backColor;
            darkBackColor = s.darkBackColor;
            backPattern = s.backPattern;
            Bold = s.Bold;
            Italic = s.Italic;
            Underline = s.Underline;
            Strike = s.Strike;
            colorRGB = s.colorRGB;
            isStyleUnset = s.isStyleUnset;
        }

        public void SetStyle(bool unset)
        {
            isStyleUnset = unset;
        }
    }

    /// <summary>The attributes of a text style that can be changed one at a time.</summary>
    public enum TextStyleFields
    {
        FontName, FontSize, Color, BackColor, BackPattern, Bold, Italic, Underline, Strike, ColorRGB
    }

    /// <summary>The grid column keys of item text styles: Name is the whole row.</summary>
    public enum GridColumnFields
    {
        Name = 65535
    }

    /// <summary>
    /// The formatting of one item in one view: its own text styles per field (65535 = whole row),
    /// its own bar styles and its row count.
    /// </summary>
    public class Format
    {
        public Dictionary<int, TextStyleEx> TextStyles = new Dictionary<int, TextStyleEx>();
        public Velvario.MPPPCL.Support.Collections.ArrayList BarStyles = new Velvario.MPPPCL.Support.Collections.ArrayList();
        public int Rows = 1;

        public bool HasTextStyles { get { return TextStyles.Count > 0; } }
        public bool HasBarStyles { get { return BarStyles.Count > 0; } }
    }
}
