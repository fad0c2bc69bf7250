namespace AlveTra
{
    /// <summary>The kind of the rows printed (the print settings' TR range).</summary>
    public enum TRType
    {
    }
}
