// Stand-in for CollaborationService.Shared.Models: what the grid sends to the collaboration server about the view and a fill.
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.support.Fill;

namespace CollaborationService.Shared.Models
{
    /// <summary>
    /// The shared view: the grid's selection, its tasks in order, the collapsed ones and the columns' fields.
    /// </summary>
    public class CollaborationViewModel
    {
        public object Selection { get; set; }
        public List<int> TaskUniqueIdList { get; set; }
        public HashSet<int> CollapsedTasksUniqueIds { get; set; }
        public int[] ColumnsFieldType { get; set; }
    }

    /// <summary>
    /// A fill: the tasks filled from, the rows filled, the fields and the direction.
    /// </summary>
    public class FillViewModel
    {
        public List<int> FillFromUniqueIds { get; set; }
        public List<int> FillToItemsRowIndex { get; set; }
        public List<int> SelectedFieldType { get; set; }
        public Fill.FillType Type { get; set; }
    }

    public static class SharedBitMatrix
    {
        /// <summary>A grid selection as the server shares it: the selected cells' [row, column].</summary>
        public static List<int[]> GetSharedBitMatrix(this BitMatrix matrix)
        {
            return matrix.GetSelectedCells().Select(c => new[] { c.row, c.col }).ToList();
        }
    }
}
