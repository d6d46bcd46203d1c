using JigLibX.Physics;

namespace Innovation
{
    /// <summary>
    /// The physics service. Making one starts a new world, which becomes the current one that
    /// new bodies enter. The game steps it itself (Game1.Update2).
    /// </summary>
    public class Physics
    {
        public PhysicsSystem PhysicsSystem { get; set; }

        public Physics()
        {
            PhysicsSystem = new PhysicsSystem();
        }
    }
}
