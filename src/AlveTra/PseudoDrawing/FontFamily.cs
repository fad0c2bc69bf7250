/*
 * Carries a font family's name; Font reads and builds it.
 */
namespace AlveTra.PseudoDrawing
{
    public class FontFamily
    {
        public string Name { get; private set; }

        public FontFamily(string name)
        {
            Name = name;
        }
    }
}
