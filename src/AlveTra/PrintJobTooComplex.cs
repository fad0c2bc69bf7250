using System;

namespace AlveTra
{
    /// <summary>The view would print on more pages than the print engine allows.</summary>
    public class PrintJobTooComplex : Exception
    {
        public PrintJobTooComplex() : base("The print job has too many pages.")
        {
        }
    }
}
