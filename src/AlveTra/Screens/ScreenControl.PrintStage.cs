namespace AlveTra.Screens
{
    public partial class ScreenControl
    {
        /// <summary>What a page being printed holds; the stages past the data are AditionalPrintData's page kinds.</summary>
        public enum EPrintStage
        {
            USEFULL_DATA = 0,
            GANTT = 1,
            /// <summary>
            /// The stages after GANTT take AditionalPrintData's page-kind values, so the two stay
            /// equal.
            /// </summary>
            LEGEND = AditionalPrintData.LEGEND_PAGE,
            NOTES = AditionalPrintData.NOTES_PAGE,
            BLANK = AditionalPrintData.BLANK_PAGE
        }
    }
}
