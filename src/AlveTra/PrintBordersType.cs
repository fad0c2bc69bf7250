using Velvario.MPPPCL.Mpp;

namespace AlveTra
{
    /// <summary>The page borders by the names the team planner's printing compares the page settings' Borders with.</summary>
    public static class PrintBordersType
    {
        /// <summary>Black borders around the page's parts (the legend), as the default single-page borders draw them.</summary>
        public const BordersType Black = BordersType.SinglePage;
    }
}
