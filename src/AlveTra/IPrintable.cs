using AlveTra.PseudoDrawing;

namespace AlveTra
{
    /// <summary>A view that prints in pages: the print engine starts it, asks its pages and prints them one by one.</summary>
    public interface IPrintable
    {
        string Name { get; }
        PageSettings PageSettings { get; }
        bool HasDataToPrint { get; }
        int NumberOfPages { get; }
        int NumberOfColumns { get; }
        int NumberOfRows { get; }
        void PrintStart(RectangleF UsefullPageSize);
        void PrintEnd();
        void PrintPage(PrintPageEventArgs e, int index);
        bool IsPageBlank(int index);
        void SetPageIsBlank(int index);
        void ResetPagesCounters();
    }
}
