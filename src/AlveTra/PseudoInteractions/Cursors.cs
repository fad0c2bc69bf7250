/*
 * Names pointer shapes; each property returns the same instance on every read.
 */
namespace AlveTra.PseudoInteractions
{
    public static class Cursors
    {
        public static Cursor Default { get; } = new Cursor();
        public static Cursor Hand { get; } = new Cursor();
        public static Cursor SizeNS { get; } = new Cursor();
        public static Cursor SizeWE { get; } = new Cursor();
        public static Cursor WaitCursor { get; } = new Cursor();
    }
}
