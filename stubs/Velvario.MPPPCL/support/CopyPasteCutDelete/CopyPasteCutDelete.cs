// Stand-in for the maker's project-file library Velvario.MPPPCL: copy, paste, cut and delete of the selected cells of a grid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Velvario.MPPPCL.Mpp;

namespace Velvario.MPPPCL.support.CopyPasteCutDelete
{
    /// <summary>Copied cells: their texts (a tab between cells, a line break after each row), and as JSON the fields and texts.</summary>
    public class ClipboardData
    {
        public string UnicodeText, ClipboardFormatJson;
    }

    /// <summary>A selection an action cannot work on (none, or not one block of cells).</summary>
    public class SelectionException : Exception
    {
        public SelectionException(string message) : base(message)
        {
        }
    }

    public static class ValidatorBitMatrix
    {
        /// <summary>The selected columns, when the selection is one block: every selected row has the same columns selected.</summary>
        public static List<int> ValidateAndReturnColumns(BitMatrix selection)
        {
            List<BitMatrix.Cell> cells = selection.GetSelectedCells().ToList();
            if (cells.Count == 0)
                throw new SelectionException("No cells are selected.");
            List<int> columns = cells.Where(c => c.row == cells[0].row).Select(c => c.col).ToList();
            if (cells.GroupBy(c => c.row).Any(g => !g.Select(c => c.col).SequenceEqual(columns)))
                throw new SelectionException("This action cannot be performed on multiple selections.");
            return columns;
        }
    }

    public static class DeleteManager
    {
        /// <summary>Deletes the items of the selected rows; the selection must be whole rows.</summary>
        public static void DeteleForSelection(ViewData view, BitMatrix selection)
        {
            if (ValidatorBitMatrix.ValidateAndReturnColumns(selection).Count < selection.Columns)
                throw new SelectionException("Only whole rows can be deleted.");
            Support.Collections.ArrayList items = new Support.Collections.ArrayList(selection.GetSelectedCells().Select(c => view.ItemAt(c.row)).Where(i => i != null).Distinct());
            if (view.ItemsType == ClassType.Resource)
                view.DeleteResources(items);
            else
                view.DeleteTasks(items);
        }
    }

    public static class CopyPasteManager
    {
        /// <summary>The texts of the selected block of cells.</summary>
        public static ClipboardData CopyForSelection(ViewData view, BitMatrix selection)
        {
            List<int> fields = ValidatorBitMatrix.ValidateAndReturnColumns(selection).Select(view.FieldAt).ToList();
            List<string[]> rows = selection.GetSelectedCells().Select(c => c.row).Distinct()
                .Select(r => fields.Select(f => view.ItemText(view.ItemAt(r), f)).ToArray()).ToList();
            return new ClipboardData
            {
                UnicodeText = string.Concat(rows.Select(r => string.Join("\t", r) + Environment.NewLine)),
                ClipboardFormatJson = JsonSerializer.Serialize(new { Fields = fields, Rows = rows })
            };
        }

        /// <summary>
        /// Pastes the copied rows of texts from the selection's top left cell, down and to the right, into the fields of those
        /// columns (the texts from the JSON when there is one, else from the text). Rows past the last item get new items.
        /// Fields that cannot be edited, or do not take the text, are left; one undo step.
        /// </summary>
        /// <exception cref="MPPPredecessorsException">a pasted predecessors text could not be applied (the other cells are pasted).</exception>
        public static void PasteForSelection(ViewData view, BitMatrix selection, ClipboardData clipboard)
        {
            List<BitMatrix.Cell> cells = selection.GetSelectedCells().ToList();
            if (cells.Count == 0)
                throw new SelectionException("No cells are selected.");
            List<string[]> rows;
            if (clipboard.ClipboardFormatJson != null)
                using (JsonDocument doc = JsonDocument.Parse(clipboard.ClipboardFormatJson))
                    rows = doc.RootElement.GetProperty("Rows").EnumerateArray().Select(r => r.EnumerateArray().Select(e => e.GetString()).ToArray()).ToList();
            else
                rows = clipboard.UnicodeText.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None).Reverse().SkipWhile(r => r == "").Reverse().Select(r => r.Split('\t')).ToList();
            int top = cells.Min(c => c.row), left = cells.Where(c => c.row == top).Min(c => c.col);
            Guid guid = Guid.NewGuid();
            MPPPredecessorsException error = null;
            for (int i = 0; i < rows.Count; i++)
            {
                object item = view.ItemAt(top + i) ?? (view.ItemsType == ClassType.Resource ? (object)view.InsertResource(view.AllResources.Count) : view.InsertTask(view.GetVisibleTasks().Count, guid));
                for (int j = 0; j < rows[i].Length && left + j < view.Table.Columns.Count; j++)
                {
                    try
                    {
                        view.SetItemField(item, view.FieldAt(left + j), rows[i][j], guid);
                    }
                    catch (MPPPredecessorsException e)
                    {
                        error = error ?? e;
                    }
                }
            }
            view.mFile.Reschedule();
            if (error != null)
                throw error;
        }
    }

    public static class CutManager
    {
        /// <summary>Copies the selected cells, then deletes whole rows, or else empties the cells whose fields take an empty text.</summary>
        public static ClipboardData CutForSelection(ViewData view, BitMatrix selection)
        {
            ClipboardData data = CopyPasteManager.CopyForSelection(view, selection);
            if (ValidatorBitMatrix.ValidateAndReturnColumns(selection).Count == selection.Columns)
                DeleteManager.DeteleForSelection(view, selection);
            else
            {
                Guid guid = Guid.NewGuid();
                foreach (BitMatrix.Cell c in selection.GetSelectedCells().Where(c => view.ItemAt(c.row) != null))
                    view.SetItemField(view.ItemAt(c.row), view.FieldAt(c.col), "", guid);
                view.mFile.Reschedule();
            }
            return data;
        }
    }
}
