using Velvario.MPPPCL.Support.Collections;

namespace AlveTra
{
    /// <summary>A printed page of notes: its lines of text.</summary>
    public class PageInfoNotes : PageInfoBase
    {
        public ArrayList Lines = new ArrayList();
    }
}
