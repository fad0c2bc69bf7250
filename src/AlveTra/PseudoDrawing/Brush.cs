using SkiaSharp;

namespace AlveTra.PseudoDrawing
{
    /// <summary>Fills shapes and text; a plain Brush fills with its Color.</summary>
    public class Brush
    {
        public Color Color { get; set; }

        /// <summary>The pattern a derived brush fills with, or null for the plain Color.</summary>
        internal virtual SKShader CreateShader()
        {
            return null;
        }
    }
}
