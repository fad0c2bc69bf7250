namespace AlveTra
{
    /// <summary>The settings of the printed page: its margins and orientation, and the printer it belongs to.</summary>
    public class PageSettings
    {
        public Margins Margins = new Margins(100, 100, 100, 100);
        public bool Landscape;
        public PrinterSettings PrinterSettings;

        public PageSettings(PrinterSettings printerSettings)
        {
            PrinterSettings = printerSettings;
        }
    }
}
