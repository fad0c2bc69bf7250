using AlveTra.PseudoDrawing;

namespace AlveTra.GridControl
{
    /// <summary>
    /// The icons of the Indicators column: a coloured disc with a sign.
    /// </summary>
    public static class Indicators
    {
        /// <summary>Deadline missed or over budget, hyperlink, overallocated, notes, subproject to refresh.</summary>
        public static readonly ImageList miscellaneous = List(Icon("!", Color.Red), Icon("@", Color.CornflowerBlue), Icon("+", Color.Red), Icon("=", Color.Olive), Icon("R", Color.Brown));
        /// <summary>Task, complete, subproject, -, -, recurring.</summary>
        public static readonly ImageList tasktype = List(Icon("T", Color.Gray), Icon("\u2713", Color.Green), Icon("P", Color.Teal), Icon("", Color.Gray), Icon("", Color.Gray), Icon("O", Color.Teal));
        /// <summary>Flexible constraint, inflexible constraint.</summary>
        public static readonly ImageList constraint = List(Icon("C", Color.CornflowerBlue), Icon("C", Color.Red));
        public static readonly Image ic_grid_timeoff = Icon("H", Color.Purple);

        internal static Image Icon(string sign, Color color)
        {
            Bitmap bitmap = new Bitmap(16, 16);
            using (Graphics g = Measurement.Graphics.FromImage(bitmap))
            {
                g.FillEllipse(new SolidBrush(color), 1, 1, 14, 14);
                StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString(sign, new Font(Global.GetUiFontName(), 7, FontStyle.Bold), Brushes.White, new RectangleF(0, 0, 16, 16), format);
            }
            return bitmap;
        }

        internal static ImageList List(params Image[] images)
        {
            ImageList list = new ImageList();
            list.Images.AddRange(images);
            return list;
        }
    }

    public static class StatusIndicators
    {
        /// <summary>Complete, on schedule, late.</summary>
        public static readonly ImageList taskstatus = Indicators.List(Indicators.Icon("\u2713", Color.Green), Indicators.Icon("", Color.CornflowerBlue), Indicators.Icon("!", Color.Red));
    }

    public static class ModeIndicators
    {
        /// <summary>Auto scheduled, manually scheduled.</summary>
        public static readonly ImageList taskMode = Indicators.List(Indicators.Icon("A", Color.Teal), Indicators.Icon("M", Color.Brown));
    }

    public static class GraphicalIndicatorsImages
    {
        /// <summary>The graphical indicators a column's criteria pick from: circles in green, yellow, red, then a few more colours.</summary>
        public static readonly ImageList Images = Indicators.List(Indicators.Icon("", Color.Green), Indicators.Icon("", Color.Yellow), Indicators.Icon("", Color.Red),
            Indicators.Icon("", Color.CornflowerBlue), Indicators.Icon("", Color.Gray), Indicators.Icon("", Color.Black));
    }
}
