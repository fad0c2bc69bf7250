/*
 * Base record for one printed page, giving its position in the print list, its horizontal column
 * and its zoom.
 */
using AlveTra.PseudoDrawing;

namespace AlveTra
{
    public abstract class PageInfoBase
    {
        public int PageIndex;
        public int ColumnIndex;
        /// <summary>
        /// Never blank by default, and the setter ignores assigned values.
        /// </summary>
        public virtual bool IsBlank
        {
            get
            {
                return false;
            }
            set
            {

            }
        }
        public override string ToString()
        {
            return PageIndex.ToString() + "\n" + this.Zoom.ToString() + "\n";
        }
        public Point Zoom = new Point(100, 100);
    }
}
