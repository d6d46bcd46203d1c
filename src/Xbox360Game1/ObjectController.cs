/*
 * Drives a JigLibX physics body as a tracked vehicle. Initialize binds the body and caches the
 * local positions of collision-skin spheres 1–8. After that, destination or destination2 turns the
 * gap between Position and destinations[0] into a steering torque0 and a throttle force0.
 * UpdateController is called by the physics system each step and applies them, along with drift
 * damping, downforce, one-shot impulses and per-sphere offsets and forces. Commands fade by 5% per
 * step, so a caller must reissue them every step to keep the vehicle moving, and after Unload,
 * init must run again.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Geometry;


namespace Xbox360Game1
{
    public class ObjectController : Controller
    {
        public Body body0;

        /// <summary>
        /// Only index 0 is ever read, through destinationPosition; init creates the list with one
        /// zero entry, and after Unload the property throws because the list is null.
        /// </summary>
        public List<Vector3> destinations;
        public Vector3 destinationPosition
        {
            get { return destinations[0]; }
            set { destinations[0] = value; }
        }
        public bool userDrive = false;
        public bool isActive = false;
        public float avoid = 1.0f;
        public bool isOnGround = true;
        public bool isRunning = false;
        public bool reachedDestination = false;
        public bool tooClose = false;
        public bool isOff=false;
        public Vector3 force0 = new Vector3(0.0f);
        public Vector3 impulsePosition = Vector3.Zero;
        public Vector3 impulseVelocity = Vector3.Zero;
        public Vector3 torque0 = new Vector3(0.0f);
        private Vector3 force1 = Vector3.Zero;
        public float maxRotation = 1.25f;
        /// <summary>
        /// Slots 0–3 belong to collision spheres 1, 3, 5 and 7, and slots 4–7 to spheres 2, 4, 6
        /// and 8.
        /// </summary>
        public Vector3[] externalForce;
        public Vector3[] externalPosition;
        private Vector3[] originalPosition;
        private Vector3[] movePosition;

        public Vector3 Position = Vector3.Zero;
        public float columnDistance = 0;
        public Vector3 columnVector = Vector3.Zero;
        /// <summary>
        /// Steering bias added to the heading error; destination shrinks it by 25% per call, e.g.
        /// 1, then 0.75, then 0.5625.
        /// </summary>
        public float collisionAlert = 0;
        /// <summary>
        /// Scales the throttle in both destination methods and the turn torque in destination2, so
        /// 0 disables them.
        /// </summary>
        public float collisionDetect = 1;
        private float angleSlip;
        private float columnAngle = 0;
        private float preAngle;
        private float proximity;

        public float tankInertia = 150000;
        public float minRange = 15;
        public float maxThrottleSpeed = 8;
        public float maxVelocity = 9;
        public float maxVelocity2 = 9;
        private bool slip=false;
        private int callsSinceUserDrive = 0;
        public ObjectController()
        {
            
        }

        public void Unload()
        {
            destinations.Clear();
            destinations = null;

            externalForce = null;
            externalPosition = null;
            originalPosition = null;
            movePosition = null;
        }


        /// <summary>
        /// body0 must be set and init run before UpdateController or either destination method
        /// reads the buffers.
        /// </summary>
        public void Initialize(Body body0)
        {
            EnableController();
            this.body0 = body0;
            init();
        }
        /// <summary>
        /// Collision-skin primitives 1–8 must be Spheres or the casts throw.
        /// </summary>
        public void init()
        {
            force0 = new Vector3(0.0f);
            torque0 = new Vector3(0.0f);

            body0.Velocity = Vector3.Zero;
            body0.SetActive();
            isOnGround = true;

            destinations = new List<Vector3>();
            destinations.Add(Vector3.Zero);

            originalPosition = new Vector3[8];
            movePosition = new Vector3[8];
            externalForce = new Vector3[8];
            externalPosition = new Vector3[8];
            for (int i = 0; i < 4; i++)
            {
                originalPosition[i] = ((Sphere)body0.CollisionSkin.GetPrimitiveLocal(i * 2 + 1)).Position;
                originalPosition[i + 4] = ((Sphere)body0.CollisionSkin.GetPrimitiveLocal(i * 2 + 2)).Position;
                movePosition[i] = originalPosition[i];
                movePosition[i + 4] = originalPosition[i + 4];
                // These lowered copies are used while moving on the ground: Y shrinks 6% toward
                // the body origin, e.g. −0.5 becomes −0.47.
                movePosition[i].Y = movePosition[i].Y * 0.94f;
                movePosition[i+4].Y = movePosition[i+4].Y * 0.94f;
            }
            for (int i = 0; i < 8; i++)
            {
                externalForce[i] = Vector3.Zero;
                externalPosition[i] = Vector3.Zero;
            }

        }

        public override void UpdateController(float dt)
        {

            body0.AngularVelocity *= 0.99f;
            // Right is the opposite of Left, so this pushes against sideways drift in proportion
            // to it, at 20 times the strength of the damping along the drive axis below (100000
            // against 5000).
            body0.AddBodyForce(Vector3.Right * Vector3.Dot(body0.Orientation.Left, body0.Velocity) * 100000);
            body0.AddBodyForce(Vector3.Forward * Vector3.Dot(body0.Orientation.Backward, body0.Velocity) * 5000);
            // Commands fade 5% per step: an unrepeated force0 of 1 is 0.95 after one step and
            // about 0.36 after twenty.
            force0 = Vector3.Lerp(force0, Vector3.Zero, 0.05f);
            torque0 = Vector3.Lerp(torque0, Vector3.Zero, 0.05f);

            if (isRunning)
            {
                if (isOff)
                {
                    body0.AddWorldForce(body0.Orientation.Down * 30000, body0.Position + 0.5f * body0.Orientation.Backward);
                }
                else
                    body0.AddWorldForce(Vector3.Down * 30000, body0.Position + 0.5f * body0.Orientation.Backward);
                // Throttle applies only below maxVelocity2. force1 eases toward force0, reaching
                // 0.05 and then 0.0975 of a steady force0, and is applied 1.75 forward and 0.1
                // down from the body origin.
                if (force0 != Vector3.Zero && body0.Velocity.LengthSquared() < maxVelocity2 * maxVelocity2)
                {
                    if (!body0.IsActive) { body0.SetActive(); }
                    isActive = true;
                    force1 = Vector3.Lerp(force1, force0, 0.05f);
                    body0.AddBodyForce(force1 * tankInertia,  Vector3.Down * 0.1f + 1.75f * Vector3.Forward);
                }
                if (torque0 != Vector3.Zero && body0.AngularVelocity.LengthSquared() < maxRotation * maxRotation)
                {
                    if (!body0.IsActive) { body0.SetActive(); }
                    // Clamp works per component with bounds (0,−2,0) and (0,2,0), so X and Z
                    // become 0 and yaw is capped at ±2, e.g. 3 becomes 2.
                    torque0 = Vector3.Clamp(torque0, 2 * Vector3.Down, 2 * Vector3.Up);
                    body0.AddBodyTorque(torque0 * tankInertia);
                }
                // A zero impulsePosition means nothing is pending; clearing the pair makes each
                // impulse apply once.
                if (impulsePosition != Vector3.Zero)
                {
                    body0.ApplyWorldImpulse(impulseVelocity, impulsePosition);
                    body0.SetActive();
                    impulsePosition = Vector3.Zero;
                    impulseVelocity = Vector3.Zero;
                }
                for (int i = 0; i < 4; i++)
                {
                    // Above speed 2 (squared 4) on the ground, the spheres use their lowered
                    // positions, and otherwise their original ones. externalPosition offsets both,
                    // and externalForce times 10000 acts at the original position.
                    if (body0.Velocity.LengthSquared() > 4 & isOnGround)
                    {
                        ((Sphere)body0.CollisionSkin.GetPrimitiveLocal(i * 2 + 1)).Position = movePosition[i] + externalPosition[i];
                        ((Sphere)body0.CollisionSkin.GetPrimitiveLocal(i * 2 + 2)).Position = movePosition[i + 4] + externalPosition[i + 4];
                        body0.AddBodyForce(10000 * externalForce[i], originalPosition[i]);
                        body0.AddBodyForce(10000 * externalForce[i + 4], originalPosition[i + 4]);
                    }
                    else
                    {
                        ((Sphere)body0.CollisionSkin.GetPrimitiveLocal(i * 2 + 1)).Position = originalPosition[i] + externalPosition[i];
                        ((Sphere)body0.CollisionSkin.GetPrimitiveLocal(i * 2 + 2)).Position = originalPosition[i + 4] + externalPosition[i + 4];
                        body0.AddBodyForce(10000 * externalForce[i], originalPosition[i]);
                        body0.AddBodyForce(10000 * externalForce[i + 4], originalPosition[i + 4]);
                    }
                }
            }
        }

        /// <summary>
        /// After user driving stops, the AI waits 100 calls before steering, because each
        /// user-driven call resets callsSinceUserDrive.
        /// </summary>
        public void destination(float minRange)
        {
            if (userDrive) { callsSinceUserDrive = 0; }
            callsSinceUserDrive += 1;
            if (userDrive || callsSinceUserDrive<100) return;
            maxVelocity2 = maxVelocity;
            columnDistance = Vector3.Distance(Position, destinationPosition);
            columnVector = Vector3.Normalize(destinationPosition - Position);
            collisionAlert = MathHelper.Lerp(collisionAlert, 0, 0.25f);
            // The dot product with the Right axis is positive when the target lies to the right,
            // and ranges from −1 to 1.
            preAngle = Vector3.Dot(body0.Orientation.Right, Vector3.Normalize(columnVector));
            if (collisionAlert != 0) preAngle *= 0.1f;
            columnAngle = MathHelper.Lerp(columnAngle, preAngle + collisionAlert, 0.25f);
            // Yaw torque is 3·columnAngle·maxRotation, e.g. 0.5 with maxRotation 1 gives 1.5,
            // before the ±2 clamp in UpdateController.
            torque0 = Vector3.Up * 3 * columnAngle * maxRotation;
            force0 = Vector3.Zero;
            reachedDestination = false;
            tooClose = false;
            // With minRange 15, beyond 18.75 the throttle drives up to speed 1.25·maxThrottleSpeed
            // (10 by default); from 10.5 to 18.75 it drives up to maxThrottleSpeed; and at 10.5 or
            // less it stops and reports arrival. The Backward axis is the drive direction.
            if (columnDistance > 1.25f * minRange)
            { if (body0.Velocity.LengthSquared() < 1.25f * maxThrottleSpeed * 1.25f * maxThrottleSpeed) { force0 = Vector3.Backward * collisionDetect; } }
            else if (columnDistance > 1.0f * minRange)
            { if (body0.Velocity.LengthSquared() < maxThrottleSpeed * maxThrottleSpeed) { force0 = Vector3.Backward * collisionDetect; } }
            else if (columnDistance > 0.7f * minRange)
            { if (body0.Velocity.LengthSquared() < 1f * maxThrottleSpeed * maxThrottleSpeed) { force0 = Vector3.Backward * collisionDetect; } }
            else
            {
                if (columnDistance <= 0.2f*minRange)
                    tooClose = true;
                else
                    force0 = Vector3.Zero;
                reachedDestination = true;
            }
            // angleSlip is the cosine between the drive axis and the target direction. slip turns
            // on below −0.707 (over 135° off) and off only above 0.95 (about 18°), so it holds its
            // state in between.
            angleSlip = Vector3.Dot(body0.Orientation.Backward, columnVector);
            if (angleSlip < -0.707f) slip = true;
            if (angleSlip > 0.95f) slip = false;
            // In slip with |collisionAlert| under 0.01, the throttle scales by angleSlip² (e.g.
            // −0.8 gives 0.64), the torque quadruples and the spin limit rises to 1.5; otherwise
            // the limit is 1.0.
            if (slip & Math.Abs(collisionAlert)<0.01f)
            {
                maxRotation = 1.5f;
                force0 *= Math.Abs(angleSlip * angleSlip);
                torque0 *= 4.0f;
            }
            else maxRotation = 1.0f;
        }
        /// <summary>
        /// Backs the tank away when it is within 0.4 times minRange, and otherwise reports arrival.
        /// Unlike destination, there is no callsSinceUserDrive delay here.
        /// </summary>
        public void destination2(float minRange)
        {
            if (userDrive) return;
            columnDistance = Vector3.Distance(Position, destinationPosition);
            columnVector = Vector3.Normalize(destinationPosition - Position); 
            preAngle = Vector3.Dot(body0.Orientation.Right, Vector3.Normalize(columnVector));
            // This is +1 when the target lies ahead along the drive axis, −1 when it is behind,
            // and 0 when it is exactly abeam, which zeroes both torque and force.
            proximity = Math.Sign(Vector3.Dot(body0.Orientation.Backward, Vector3.Normalize(columnVector)));
            columnAngle = MathHelper.Lerp(columnAngle, preAngle + collisionAlert, 0.25f);
            torque0 = Vector3.Up * 1f * columnAngle * collisionDetect *proximity;
            force0 = Vector3.Zero;
            reachedDestination = false;
            tooClose = false;
            // Inside 0.4·minRange the push is half strength along Forward, opposite the drive
            // axis, so with proximity +1 the tank backs away.
            if (columnDistance <= 0.4f * minRange) { tooClose = true; if (body0.Velocity.LengthSquared() < maxThrottleSpeed * maxThrottleSpeed) force0 = 0.5f * Vector3.Forward * collisionDetect * proximity; }
            else { reachedDestination = true; force0 = Vector3.Zero; }
        }
    }
}
