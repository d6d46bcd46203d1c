/*
 * Holds parallel arrays of objective target numbers and their names.
 */
using JigLibX.Geometry;

namespace Xbox360Game1
{
    internal struct MissionObjectives
    {
        public int[] targets;
        public string[] names;
    }
}
