namespace AlveTra
{
    /// <summary>The start or the end of a print job.</summary>
    public class PrintEventArgs
    {
        /// <summary>Set to stop the job.</summary>
        public bool Cancel;
    }
}
