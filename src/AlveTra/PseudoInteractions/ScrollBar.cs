using System;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// Base of the horizontal and vertical scroll bars. Value stays within Minimum..Maximum-LargeChange+1,
    /// as a user could scroll it.
    /// </summary>
    public class ScrollBar : Control
    {
        private int mValue;
        private int mMinimum;
        private int mMaximum = 100;
        private int mLargeChange = 10;

        /// <summary>Raised when the user moves the thumb (through OnScroll), before Value changes</summary>
        public event ScrollEventHandler Scroll;
        /// <summary>Raised when Value changes, unless RaiseEvents is off</summary>
        public event EventHandler ValueChanged;

        public int SmallChange { get; set; } = 1;
        /// <summary>Whether a change of Value raises ValueChanged</summary>
        public bool RaiseEvents { get; set; } = true;
        /// <summary>Tells the host that its own scroll bar must be moved to Value</summary>
        public bool ToRefreshRealScroll { get; set; }

        public int Minimum
        {
            get { return mMinimum; }
            set { mMinimum = value; Value = mValue; }
        }

        public int Maximum
        {
            get { return mMaximum; }
            set { mMaximum = value; Value = mValue; }
        }

        public int LargeChange
        {
            get { return mLargeChange; }
            set { mLargeChange = value; Value = mValue; }
        }

        public int Value
        {
            get { return mValue; }
            set
            {
                value = Math.Max(mMinimum, Math.Min(value, mMaximum - mLargeChange + 1));
                if (value == mValue)
                    return;
                mValue = value;
                if (RaiseEvents)
                    ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The user moved the thumb to e.NewValue: raises Scroll, then moves Value there</summary>
        public void OnScroll(ScrollEventArgs e)
        {
            e.OldValue = mValue;
            Scroll?.Invoke(this, e);
            Value = e.NewValue;
        }
    }
}
