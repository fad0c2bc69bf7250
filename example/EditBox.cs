using System;
using AlveTra.GridControl;
using AlveTra.PseudoInteractions;

namespace Example
{
    /// <summary>
    /// The host's edit control over a grid cell, as a platform's text box would be: the grid asks the host to show it,
    /// reads its text back when the edit ends, and tells the host to hide it; the host shows the grid's messages.
    /// </summary>
    public class EditBox
    {
        public TCell Cell;
        public string Text;

        public void Attach(GridControl grid)
        {
            grid.OnShowEditControl = (cell, key) => { if (cell.EditControlType != TCell.InputType.None) { Cell = cell; Text = cell.Text; } };
            grid.ExistEditControl = () => Cell != null;
            grid.GetTextEditControl = () => Cell != null ? Text : null;
            grid.CheckEditControlValue = () => true;
            grid.OnHideEditControl = () => { Cell = null; Text = null; };
            grid.ShowMessageBox = (text, caption) => Console.WriteLine(caption + ": " + text);
            grid.ShowColumnDefinition = (column, insert) => false;
        }

        /// <summary>The user clicks the cell twice (select, then edit), types the text and presses Enter.</summary>
        public void Type(GridControl grid, TCell cell, string text)
        {
            Program.Click(grid, cell);
            Program.Click(grid, cell);
            Text = text;
            grid.EditControl_KeyDown(null, new KeyEventArgs(Keys.Return));
        }
    }
}
