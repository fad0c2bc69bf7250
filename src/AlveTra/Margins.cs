/*
 * Holds four integer page margins that compare by value. Equals, == and != all compare the four
 * sides, GetHashCode mixes them, and Clone returns a new Margins with the same values. For ==, two
 * nulls count as equal, and a null compared with a non-null is unequal.
 */
using System;

namespace AlveTra
{
    public class Margins : ICloneable
    {
        public int Top { get; set; }
        public int Bottom { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }

        public Margins()
        {
            Top = 0;
            Left = 0;
            Bottom = 0;
            Right = 0;
        }

        /// <summary>
        /// Arguments come in the order left, right, top, bottom, not in the order the properties
        /// are set.
        /// </summary>
        public Margins(int left, int right, int top, int bottom)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        /// <summary>
        /// Each value is cast to int, which truncates toward zero: 12.9 becomes 12 and -0.5 becomes
        /// 0.
        /// </summary>
        public Margins(float left, float right, float top, float bottom)
        {
            Top = (int)top;
            Left = (int)left;
            Bottom = (int)bottom;
            Right = (int)right;
        }

        public override bool Equals(object obj)
        {
            // A null argument also fails this type test, so Equals(null) returns false.
            if (!(obj is Margins))
            {
                return false;
            }
            Margins opm2 = (Margins)obj;
            return opm2.Left == Left && opm2.Right == Right && opm2.Top == Top && opm2.Bottom == Bottom;
        }

        public static bool operator ==(Margins left, Margins right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) return false;
            return left.Left == right.Left && left.Right == right.Right && left.Top == right.Top && left.Bottom == right.Bottom;
        }

        public static bool operator !=(Margins left, Margins right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            // Each side except Left is rotated left within 32 bits before XOR: Right by 13, Top by
            // 26 and Bottom by 7. Because of this, swapping two equal-sized sides usually gives a
            // different hash.
            return (int)(Left ^ ((Right << 13) | (int)((uint)Right >> 19)) ^ ((Top << 26) | (int)((uint)Top >> 6)) ^ ((Bottom << 7) | (int)((uint)Bottom >> 25)));
        }

        public object Clone()
        {
            return new Margins(Left, Right, Top, Bottom);
        }
    }
}
