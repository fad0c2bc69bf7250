namespace AlveTra
{
    /// <summary>A page image of a print preview; the owner of a ring image.</summary>
    public class PageImage
    {
    }
}
