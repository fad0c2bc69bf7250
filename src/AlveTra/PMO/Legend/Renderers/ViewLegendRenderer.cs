/*
 * Draws the legend onto a Graphics: a title line across the control's width, and for each item a
 * bordered colour swatch with its label to the right. Items are drawn at the origin, so the caller
 * must translate to the item's cell first. Both draw calls share one font, created on first use
 * and then reused.
 */
using AlveTra.PseudoDrawing;

namespace AlveTra.PMO.Legend.Renderers
{
    internal static class ViewLegendRenderer
    {
        private static Font m_Font;

        private static Font Font
        {
            get
            {
                // The font is built once, on first access, and kept for all later header and item
                // draws.
                if (m_Font == null)
                {
                    m_Font = new Font(Global.GetUiFontName(), 11f, FontStyle.Regular);
                }
                return m_Font;
            }
        }

        public static void DrawLegendHeader(Graphics graphics, ViewLegendControl control)
        {
            graphics.DrawString(
                Global.lang?.ValueForKey("kTeamScheduling_Legend_Title") ?? "Legend",
                Font,
                Brushes.Black,
                0, 0,
                control.Width, ViewLegendControl.TitleHeight,
                new StringFormat
                {
                    LineAlignment = StringAlignment.Center,
                }
            );
        }

        public static void DrawLegendItem(
            Graphics graphics, ViewLegendControl.LegendItemMetrics itemMetrics
        )
        {
            // The outline box is ItemWidth plus one border width on each axis, so the fill inset
            // by the border sits inside it: with 20 and 1, the outline spans 0 to 21 and the fill
            // covers 1 to 21.
            graphics.DrawRectangle(new Pen(itemMetrics.Item.BorderColor, (float)ViewLegendControl.ItemBorderWidth),
                0, 0,
                ViewLegendControl.ItemWidth + ViewLegendControl.ItemBorderWidth,
                ViewLegendControl.ItemHeight + ViewLegendControl.ItemBorderWidth
            );

            graphics.FillRectangle(new SolidBrush(itemMetrics.Item.Color),
                ViewLegendControl.ItemBorderWidth,
                ViewLegendControl.ItemBorderWidth,
                ViewLegendControl.ItemWidth,
                ViewLegendControl.ItemHeight
            );

            // The label starts 6 units past the swatch's left edge and gets the cell width minus
            // 26, which matches the 6 plus ItemWidth that PerformLayout adds to the widest title.
            // Changing this gap on its own would clip or misplace labels.
            graphics.DrawString(
                itemMetrics.Item.Title,
                Font,
                Brushes.Black,
                ViewLegendControl.ItemWidth + 6, 0,
                itemMetrics.Width - ViewLegendControl.ItemWidth - 6, itemMetrics.Height,
                new StringFormat
                {
                    LineAlignment = StringAlignment.Center,
                }
            );
        }
    }
}
