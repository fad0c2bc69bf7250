/*
 * Names the hatch fill patterns; the values are not consecutive, so code must use the names rather
 * than count through them.
 */
namespace AlveTra.PseudoDrawing
{
    public enum HatchStyle
    {
        Horizontal = 0,
        BackwardDiagonal = 3,
        Cross = 4,
        Percent25 = 9,
        Percent30 = 10,
        Percent50 = 12,
        Percent70 = 14,
        Percent90 = 17,
        LightDownwardDiagonal = 18,
        LightUpwardDiagonal = 19,
        LightVertical = 24,
        LightHorizontal = 25,
        SmallGrid = 48
    }
}
