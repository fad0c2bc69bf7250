/*
 * Carries the alignment, flags and trimming that DrawString reads when laying text out. The
 * parameterless constructor passes no flags, and both constructors set trimming to Character.
 * Clone copies every setting, so a caller can adjust a copy without changing a shared format.
 */
using System;

namespace AlveTra.PseudoDrawing
{
    /// <summary>How DrawString lays text out in its rectangle.</summary>
    public class StringFormat : IDisposable
    {
        public StringAlignment Alignment { get; set; }
        public StringAlignment LineAlignment { get; set; }
        public StringFormatFlags FormatFlags { get; set; }
        public StringTrimming Trimming { get; set; }

        public StringFormat() : this(0)
        {
        }

        public StringFormat(StringFormatFlags options)
        {
            FormatFlags = options;
            Trimming = StringTrimming.Character;
        }

        public StringFormat Clone()
        {
            // All four settings are enums, so the memberwise copy is complete and changes to the
            // clone leave the source unchanged.
            return (StringFormat)MemberwiseClone();
        }

        /// <summary>A format holds nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
