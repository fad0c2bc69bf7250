using AlveTra;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;

namespace Tests
{
    /// <summary>The app state a host sets up before it creates a view with a grid.</summary>
    internal static class Host
    {
        /// <summary>Opens the file as the app's project and gives the grid's columns a blank 14x14 image.
        /// The app comes first: TColumn's static constructor reads it.</summary>
        internal static void Open(MPPFile file)
        {
            // This replaces whatever app an earlier test left in Global, so each opened file
            // starts with its own app.
            Global.app = new Global.App(file);
            TColumn.ColumnImages = new ImageList();
            TColumn.ColumnImages.Images.Add(new Bitmap(14, 14));
        }
    }
}
