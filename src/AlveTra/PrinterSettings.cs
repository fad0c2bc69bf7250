namespace AlveTra
{
    /// <summary>The settings of a print job: the pages to print and the default page settings.</summary>
    public class PrinterSettings
    {
        public PageSettings DefaultPageSettings;
        public PrintRange PrintRange;
        public int FromPage, ToPage;

        public PrinterSettings()
        {
            DefaultPageSettings = new PageSettings(this);
        }
    }
}
