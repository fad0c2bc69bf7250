namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// A mouse pointer shape a control asks for; the host tells them apart by their Cursors and CustomCursors names
    /// </summary>
    public class Cursor
    {
    }
}
