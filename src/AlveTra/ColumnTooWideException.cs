using System;

namespace AlveTra
{
    /// <summary>A column of the grid is wider than the printed page.</summary>
    public class ColumnTooWideException : Exception
    {
        public ColumnTooWideException() : base("A column is wider than the page.")
        {
        }
    }
}
