// Stand-in for the maker's project-file library Velvario.MPPPCL: filling cells of a grid from other rows (fill down, right, left).
using System;
using System.Collections.Generic;
using Velvario.MPPPCL.Mpp;

namespace Velvario.MPPPCL.support.Fill
{
    public class Fill
    {
        /// <summary>Which cells give the values: the first rows of the selection (down), its top left row (right), its bottom right row (left).</summary>
        public enum FillType
        {
            FillDown, Right, Left
        }
    }

    /// <summary>A fill asked of a view. Fill is the drag of the fill handle, which fills down from the cells the drag began on.</summary>
    public struct FillType
    {
        public static readonly FillType Fill = new FillType { mType = global::Velvario.MPPPCL.support.Fill.Fill.FillType.FillDown };
        global::Velvario.MPPPCL.support.Fill.Fill.FillType mType;

        public static implicit operator global::Velvario.MPPPCL.support.Fill.Fill.FillType(FillType type)
        {
            return type.mType;
        }
    }

    public static class FillManager
    {
        /// <summary>
        /// Gives each target item the source items' texts of the fields, the sources taken in turn (so several first rows repeat
        /// down the selection). Fields the target cannot edit are left; the project is scheduled once at the end. With
        /// registerUndo the whole fill is one undo step.
        /// </summary>
        public static void FillForSelection(ViewData view, List<object> from, List<object> to, List<int> fields, Fill.FillType type, Guid guid, bool registerUndo)
        {
            bool paused = view.mFile.undoManager.IsRegisteringPaused;
            view.mFile.undoManager.IsRegisteringPaused = paused || !registerUndo;
            try
            {
                for (int i = 0; i < to.Count && from.Count > 0; i++)
                    foreach (int field in fields)
                        view.SetItemField(to[i], field, view.ItemText(from[i % from.Count], field), guid);
            }
            finally
            {
                view.mFile.undoManager.IsRegisteringPaused = paused;
                view.mFile.Reschedule();
            }
        }
    }
}
