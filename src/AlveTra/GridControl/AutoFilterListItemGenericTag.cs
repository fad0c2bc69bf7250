namespace AlveTra.GridControl
{
    /// <summary>
    /// The tag of an item of a column's auto-filter list.
    /// </summary>
    public class AutoFilterListItemGenericTag
    {
        /// <summary>
        /// The kinds of information an auto-filter list shows.
        /// </summary>
        public static class GenericInformationTypes
        {
            public const int Normal = 0;
        }
    }
}
