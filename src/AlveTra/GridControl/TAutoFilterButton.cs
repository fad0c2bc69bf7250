using System;

namespace AlveTra.GridControl
{
    /// <summary>
    /// The auto-filter button on a column title; the platform builds it through BuildAutofilterButton.
    /// </summary>
    public abstract class TAutoFilterButton : TColumnButtonBase
    {
        public static Func<GridControl, TColumn, TAutoFilterButton> BuildAutofilterButton;
    }
}
