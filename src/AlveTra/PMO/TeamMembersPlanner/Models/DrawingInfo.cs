/*
 * Holds a bar's drawn rectangle in float pixels; Clone gives an independent copy.
 */
namespace AlveTra.PMO.TeamMembersPlanner.Models
{
  public class DrawingInfo
  {
    public float X { get; set; }
    public float Y { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }

    public DrawingInfo Clone()
    {
      return new DrawingInfo()
      {
        X = X,
        Y = Y,
        Width = Width,
        Height = Height
      };
    }
  }
}
