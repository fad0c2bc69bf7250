namespace AlveTra.PseudoDrawing
{
    public class Pen
    {
        public Color Color { get; set; }
        public float Width { get; set; }
        public DashStyle DashStyle { get; set; }

        /// <summary>Dash and gap lengths, in pen widths; when set it overrides DashStyle.</summary>
        public float[] DashPattern { get; set; }

        public Pen(Color color) : this(color, 1f)
        {
        }

        public Pen(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        /// <summary>A pen of the brush's colour.</summary>
        public Pen(Brush brush, float width) : this(brush.Color, width)
        {
        }
    }
}
