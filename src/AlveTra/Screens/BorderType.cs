using Velvario.MPPPCL.Mpp;

namespace AlveTra.Screens
{
    /// <summary>The page borders by the names the Gantt chart's printing compares the page settings' Borders with.</summary>
    public static class BorderType
    {
        /// <summary>The default: a border around the first page's parts only.</summary>
        public const BordersType BORDER_DEFAULT = BordersType.SinglePage;
    }
}
