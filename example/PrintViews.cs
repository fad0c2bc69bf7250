using System;
using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.Screens;

namespace Example
{
    public static partial class Program
    {
        /// <summary>
        /// Prints the view as a host does, with a header, a footer and a legend text set on it: builds its print settings, starts the job on a
        /// Letter page, prints each page that is not blank into its own PNG (out-1.png, out-2.png, ...) and ends the job.
        /// </summary>
        static void Print(ScreenControl view, string path)
        {
            Global.app.mFile.ProjectHeader.Company = "Velvet Works";
            Global.app.mFile.ProjectHeader.ProjectTab = "Website relaunch";
            view.View.Header_RTF_Left = "&[Company]";
            view.View.Header_RTF_Center = "&[Project Title]";
            view.View.Header_RTF_Right = "&[View]";
            view.View.Footer_RTF_Center = "Page &[Page] of &[Pages]";
            view.View.Legend_RTF_Left = "Project: &[Project Title]\nDate: &[Date]";
            view.PageSettings = new AdvancedPrintSettings(SettingType.View, view.View.ScreenType, view.View);
            IPrintable printable = (IPrintable)view;
            if (!printable.HasDataToPrint)
            {
                Console.WriteLine("the view has nothing to print");
                return;
            }
            RectangleF page = PrintEngine.GetUsefulAreaOfThePage(printable.PageSettings);
            RectangleF bounds = new RectangleF(0, 0, page.Right + printable.PageSettings.Margins.Right, page.Bottom + printable.PageSettings.Margins.Bottom);
            printable.PrintStart(page);
            int pages = printable.NumberOfPages, printed = 0;
            for (int i = 0; i < pages; i++)
            {
                if (printable.IsPageBlank(i))
                    continue;
                string file = path.Substring(0, path.Length - 4) + "-" + (++printed) + ".png";
                Snapshot((int)bounds.Width, (int)bounds.Height, file, g => printable.PrintPage(new PrintPageEventArgs(g, page, bounds, printable.PageSettings, view.PageSettings.PrintLegend), i));
            }
            printable.PrintEnd();
            Console.WriteLine(printed + " of " + pages + " pages printed");
        }
    }
}
