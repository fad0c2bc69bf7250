using System;
using AlveTra.Screens;
using Velvario.HPV_Solo.Screens.Resource_Graph;

namespace AlveTra.ResourceGraph
{
    /// <summary>
    /// One side of the resource graph: a control filled by the panel that paints that side through ResGraph.
    /// </summary>
    public class ResourceGraphControl : UserControl
    {
        /// <summary>
        /// The panel that paints this side; it fills the control
        /// </summary>
        public PanelResGraph panel;

        public ResourceGraphControl(bool left)
        {
            panel = new PanelResGraph(left);
            panel.Parent = this;
        }

        public override void OnResize(EventArgs e)
        {
            panel.Size = ClientSize;
            base.OnResize(e);
        }

        /// <summary>
        /// The zoom levels of the graph's timescale, from the closest (level 0) to the farthest; a level sets the unit's
        /// upper tier, lower tier and size.
        /// </summary>
        public class Zoom
        {
            // top units, bottom units (0 years, 1 months, 2 weeks, 3 days), size index (50% .. 300%)
            static readonly int[,] Levels =
            {
                { 2, 3, 5 }, { 2, 3, 4 }, { 2, 3, 3 }, { 2, 3, 2 }, { 2, 3, 1 }, { 2, 3, 0 },
                { 1, 2, 2 }, { 1, 2, 0 }, { 0, 1, 2 }, { 0, 1, 0 }, { 0, 0, 2 }
            };

            private Unit unit;
            private int level;

            /// <summary>
            /// The width (pixels) the graph is shown in, for the zoom dialog
            /// </summary>
            public int viewSize;

            public Zoom(Unit unit)
            {
                this.unit = unit;
                Update(unit.topUnitsIndex, unit.bottomUnitsIndex, unit.sizeIndex);
            }

            /// <summary>
            /// The current level; setting it gives the unit that level's tiers and size
            /// </summary>
            public double currentLevel
            {
                get { return level; }
                set
                {
                    level = Math.Max(0, Math.Min(Levels.GetLength(0) - 1, (int)Math.Round(value)));
                    unit.topUnitsIndex = Levels[level, 0];
                    unit.bottomUnitsIndex = Levels[level, 1];
                    unit.sizeIndex = Levels[level, 2];
                }
            }

            /// <summary>
            /// True while a closer level remains (the view asks it whether it can zoom in)
            /// </summary>
            public bool IsLastIn()
            {
                return level > 0;
            }

            /// <summary>
            /// True while a farther level remains (the view asks it whether it can zoom out)
            /// </summary>
            public bool IsLastOut()
            {
                return level < Levels.GetLength(0) - 1;
            }

            /// <summary>
            /// Zooms in one level
            /// </summary>
            public void Decrease()
            {
                currentLevel = level - 1;
            }

            /// <summary>
            /// Zooms out one level
            /// </summary>
            public void Increase()
            {
                currentLevel = level + 1;
            }

            /// <summary>
            /// Takes the level nearest to tiers and size set elsewhere (the timescale dialog): the one that gives a year
            /// the nearest width; the unit keeps them as they are
            /// </summary>
            public void Update(int topUnits, int bottomUnits, int size)
            {
                TimeSpan year = TimeSpan.FromDays(365);
                int width = unit.Size(year, bottomUnits, size, topUnits == bottomUnits);
                for (int i = 0; i < Levels.GetLength(0); i++)
                {
                    if (Math.Abs(unit.Size(year, Levels[i, 1], Levels[i, 2], Levels[i, 0] == Levels[i, 1]) - width) <
                        Math.Abs(unit.Size(year, Levels[level, 1], Levels[level, 2], Levels[level, 0] == Levels[level, 1]) - width))
                        level = i;
                }
            }
        }
    }
}
