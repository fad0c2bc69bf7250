/*
 * Holds the legend items, places them in columns and hands the painting to ViewLegendRenderer.
 * Resizing or changing items through AddItem or ClearItems only sets a dirty flag. Draw then
 * reruns the layout, measuring titles with the Graphics it is given. Items fill each column
 * downward from below the title and start a new column when the next cell would pass Height. Every
 * cell has the same width, set by the widest title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveTra.PMO.Legend.Renderers;
using AlveTra.PseudoDrawing;

namespace AlveTra.PMO.Legend
{
    public class ViewLegendControl
    {
        public Color BackgroundColor;

        private int m_Width;
        /// <summary>
        /// Every set marks the layout dirty, even when the value is unchanged.
        /// </summary>
        public int Width
        {
            get { return m_Width; }
            set
            {
                m_Width = value;
                OnResize();
            }
        }

        private int m_Height;
        public int Height
        {
            get { return m_Height; }
            set
            {
                m_Height = value;
                OnResize();
            }
        }

        /// <summary>
        /// Adding to or removing from this list directly does not set the dirty flag, so the layout
        /// stays stale until another change sets it.
        /// </summary>
        public readonly List<LegendItem> Items = new List<LegendItem>();

        /// <summary>
        /// Cell positions in Items order, rebuilt by PerformLayout; Draw paints from these, not
        /// from Items.
        /// </summary>
        private readonly List<LegendItemMetrics> ItemsMetrics = new List<LegendItemMetrics>();

        public const int TitleHeight = 32;

        public const int ItemWidth = 20;
        public const int ItemHeight = 20;
        public const int ItemBorderWidth = 1;
        public const int HorizontalPadding = 8;
        public const int VerticalPadding = 4;
        public const int MaxColumnWidth = 300;

        /// <summary>
        /// Starts true so the first Draw always lays out.
        /// </summary>
        private bool m_MustPerformLayout = true;

        public ViewLegendControl()
        {
        }

        private void OnResize()
        {
            m_MustPerformLayout = true;
        }

        public void AddItem(String title, Color color, Color borderColor = null)
        {
            // A null border colour falls back to mid grey, so the class's black default never
            // applies here.
            Items.Add(new LegendItem
            {
                Title = title,
                Color = color,
                BorderColor = borderColor ?? Color.FromArgb(159, 159, 159)
            });

            m_MustPerformLayout = true;
        }

        public void ClearItems()
        {
            Items.Clear();
            m_MustPerformLayout = true;
        }

        private void PerformLayout(Graphics graphics)
        {
            ItemsMetrics.Clear();

            // Each title is measured and the widest is rounded up; an empty list gives 0.
            int maxTextWidth = (int)Math.Ceiling(
                Items.Select(item => graphics.MeasureString(item.Title, new Font("Arial", 11)).Width).DefaultIfEmpty(0f).Max()
            );

            int columnWidth = maxTextWidth + 6 + ItemWidth;

            int paddingX = HorizontalPadding;
            int paddingY = TitleHeight;

            int curX = paddingX;
            int curY = paddingY;

            int cellWidth = Math.Min(columnWidth, MaxColumnWidth);
            int cellHeight = ItemHeight + 2 * ItemBorderWidth;

            foreach (var item in Items)
            {
                var metrics = new LegendItemMetrics
                {
                    X = curX,
                    Y = curY,
                    Width = cellWidth,
                    Height = cellHeight,
                    Item = item
                };
                ItemsMetrics.Add(metrics);

                curY += VerticalPadding;
                curY += cellHeight;

                // For example, with Height 100, the first cell sits at 32 and the second at 58.
                // The next would start at 84, and 84 + 22 > 100, so it moves to a new column at x
                // 142, back at y 32.
                if (curY + cellHeight > Height)
                {
                    curX += cellWidth + HorizontalPadding;
                    curY = paddingY;
                }
            }

            m_MustPerformLayout = false;
        }

        public void Draw(Graphics graphics)
        {
            if (m_MustPerformLayout)
            {
                PerformLayout(graphics);
            }

            ViewLegendRenderer.DrawLegendHeader(graphics, this);

            graphics.Save();
            graphics.TranslateTransform(HorizontalPadding, 0);
            foreach (var item in ItemsMetrics)
            {
                graphics.Save();
                // Each item gets its own Save/Restore around its translation, so cell offsets
                // apply per item.
                graphics.TranslateTransform(item.X, item.Y);
                ViewLegendRenderer.DrawLegendItem(graphics, item);
                graphics.Restore();
            }
            graphics.Restore();
        }

        public class LegendItem
        {
            public String Title;

            public Color Color;
            public Color BorderColor = Color.Black;
        }

        public class LegendItemMetrics
        {
            public int X;
            public int Y;

            public int Width;
            public int Height;

            public LegendItem Item;
        }
    }
}
