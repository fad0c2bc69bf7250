using System;
using AlveTra.PseudoDrawing;

namespace AlveTra
{
    public static class Utils
    {
        /// <summary>The Guid of the team members planner view.</summary>
        public static readonly Guid TeamMembersPlannerGuid = new Guid("5b1c0a7e-3d2f-4e8a-9c61-7f04d2b8e913");

        /// <summary>True when the segment from a to b has a point inside r (Liang-Barsky clipping).</summary>
        public static bool LineIntersectsRect(PointF a, PointF b, RectangleF r)
        {
            float t0 = 0, t1 = 1, dx = b.X - a.X, dy = b.Y - a.Y;
            float[] p = { -dx, dx, -dy, dy };
            float[] q = { a.X - r.Left, r.Right - a.X, a.Y - r.Top, r.Bottom - a.Y };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0)
                        return false;
                }
                else if (p[i] < 0)
                    t0 = Math.Max(t0, q[i] / p[i]);
                else
                    t1 = Math.Min(t1, q[i] / p[i]);
            }
            return t0 <= t1;
        }
    }
}
