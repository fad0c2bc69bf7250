/*
 * Holds the shared state for drawing a Gantt chart header band: the view, timescale, date pattern,
 * a start date that SetDate moves and GetDate reads, the earliest start and project finish, and an
 * optional panel. The base Draw, tip-point and tip-text methods do nothing, so a subclass must
 * override them to draw the header and give tooltips.
 */
using System;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;

namespace AlveTra.Gantt_Chart
{
    public class DrawHeadBack
    {
        public Timescale mTimescale;
        protected MPPDatePattern mDatePattern;
        protected DateTime mStart;
        protected DateTime MEarliestStart;
        protected DateTime mProjectFinish;
        private float mHeight = 51;
        public bool mClear = true;
        public ViewData mView;
        public int mUnitSize = -1;
        public Panel mPanel;

        public float Height
        {
            get
            {
                // An attached panel's height wins. The stored height, which is 51 unless the full
                // constructor sets it, is used only when no panel is given.
                return mPanel != null ? mPanel.Height : mHeight;
            }
        }



        public DrawHeadBack() { }

        public DrawHeadBack(ViewData _View, Timescale _Timescale, DateTime _Start, DateTime _EarliestStart, DateTime _ProjectFinish, MPPDatePattern _DatePattern, Panel _panel, float _Height)
        {
            mView = _View;
            mTimescale = _Timescale;
            mStart = _Start;
            MEarliestStart = _EarliestStart;
            mProjectFinish = _ProjectFinish;
            mPanel = _panel;
            mHeight = _Height;
            mDatePattern = _DatePattern;
        }
        public void SetDate(DateTime _Date)
        {
            mStart = _Date;
        }
        public DateTime GetDate()
        {
            return mStart;
        }
        public virtual void Draw(Graphics g, bool DrawNW)
        {
        }
        /// <summary>
        /// The base returns (-1, -1) to mean there is no tooltip point, and GetTipText returns an
        /// empty string to match.
        /// </summary>
        public virtual PointF GetTipPoint(int mX, int mY)
        {
            return new PointF(-1, -1);
        }
        public virtual String GetTipText(PointF mTip)
        {
            return "";
        }
    }
}
