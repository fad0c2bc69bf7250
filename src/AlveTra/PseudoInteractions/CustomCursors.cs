/*
 * Holds one instance per pointer shape, created when the class is initialised and returned on
 * every read. All are made by the same parameterless constructor, so within this code the shapes
 * differ only by which property returns them.
 */
namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// The grid's and the charts' own pointer shapes
    /// </summary>
    public static class CustomCursors
    {
        public static Cursor CursorCross { get; } = new Cursor();
        public static Cursor CursorDownArrow { get; } = new Cursor();
        public static Cursor CursorMove { get; } = new Cursor();
        public static Cursor CursorRightArrow { get; } = new Cursor();
        public static Cursor CursorVResize { get; } = new Cursor();
        public static Cursor Linking { get; } = new Cursor();
        public static Cursor Moving { get; } = new Cursor();
        public static Cursor Progress { get; } = new Cursor();
        public static Cursor Resize { get; } = new Cursor();
        public static Cursor Split { get; } = new Cursor();
    }
}
