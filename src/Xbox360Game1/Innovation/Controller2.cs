using Microsoft.Xna.Framework;
using JigLibX.Physics;

namespace Innovation
{
    /// <summary>
    /// Moves a body from outside the physics step. The game writes a request from its own thread
    /// and the next step applies it once: a zero vector means nothing is pending, as in
    /// ObjectController.
    /// </summary>
    public class Controller2 : Controller
    {
        public Body body0;
        public Vector3 instantPosition = Vector3.Zero;
        public Vector3 instantVelocity = Vector3.Zero;
        public Vector3 impulsePosition = Vector3.Zero;
        public Vector3 impulseVelocity = Vector3.Zero;

        public void Initialize(Body body0)
        {
            EnableController();
            this.body0 = body0;
        }

        public override void UpdateController(float dt)
        {
            // Teleport, e.g. a missile to its launch point or a spent one out of the way.
            if (instantPosition != Vector3.Zero)
            {
                body0.Position = instantPosition;
                instantPosition = Vector3.Zero;
                body0.SetActive();
            }
            if (instantVelocity != Vector3.Zero)
            {
                body0.Velocity = instantVelocity;
                instantVelocity = Vector3.Zero;
                body0.SetActive();
            }
            // Knock-back from blasts and hits, applied at a world point.
            if (impulsePosition != Vector3.Zero)
            {
                body0.ApplyWorldImpulse(impulseVelocity, impulsePosition);
                body0.SetActive();
                impulsePosition = Vector3.Zero;
                impulseVelocity = Vector3.Zero;
            }
        }
    }
}
