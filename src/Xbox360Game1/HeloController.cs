/*
 * Steers a JigLibX rigid body toward a target point. destination or destination2 turn the
 * position, target and body orientation into values stored in fields: force0, torque0,
 * torqueStabalize, and the reachedDestination and tooClose flags. UpdateController then applies
 * these to body0 on each physics step. Initialize must run first, since every method reads body0.
 * Angular damping and the three velocity-based forces act on every step, while throttle, vertical
 * force, hover, steering, stabilizing torque and queued impulses only act while isOnGround is
 * true.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace Xbox360Game1
{
    #region Containers

    public class HeloController : JigLibX.Physics.Controller
    {
        /// <summary>
        /// When true, destination returns at once, so the last computed force and torques stay in
        /// place.
        /// </summary>
        public bool userDrive = false;

        public JigLibX.Physics.Body body0;

        /// <summary>
        /// destination overwrites its Y with Position.Y, so after that call the target sits at the
        /// vehicle's own height.
        /// </summary>
        public Vector3 destinationPosition;
        public Vector3 avoidVector = Vector3.Zero;
        private float preAngle, rollTilt, pitchTilt;

        private float proximity;

        public bool isOnGround=true;
        public bool attackRun = false;
        public bool canThisTankFire = false;

        public bool reachedDestination = false;
        public bool tooClose = false;
        public bool isInCity = false;

        /// <summary>
        /// Throttle produced by the steering methods; UpdateController applies three quarters of
        /// it, and only while isInAir.
        /// </summary>
        public Vector3 force0 = new Vector3(0);

        public Vector3 impulsePosition=Vector3.Zero;
        public Vector3 impulseVelocity=Vector3.Zero;

        public Vector3 torque0 = new Vector3(0);

        /// <summary>
        /// Counter-torque rebuilt in destination from roll and pitch, and added on every grounded
        /// step.
        /// </summary>
        public Vector3 torqueStabalize = Vector3.Zero;

        public Vector3 torque1 = new Vector3(0);

        public Vector3 theNormal = Vector3.Up;

        public float verticalVelocity = 0f;
        public float maxRotation = 2f;
        public float maxRot = 1f;

        public Vector3 Position = Vector3.Zero;

        public float columnDistance = 0f;
        public Vector3 columnVector = Vector3.Zero;

        public float collisionAlert = 0f;

        private float columnAngle = 0f;

        public float tankInertia = 150000f;
        public float minRange = 15f;
        public float maxThrottleSpeed = 8f;
        /// <summary>
        /// maxVelocity2 is the speed cap checked in UpdateController; destination resets it from
        /// maxVelocity on each call.
        /// </summary>
        public float maxVelocity=25f, maxVelocity2 = 25f;

        public bool isInAir = false;
        public float hover = 0f;
        public float upOffset = 0.25f, turnOffset = 0.25f;

        #endregion

        public HeloController()
            :base()
        {
        }
        /// <summary>
        /// Stores the body and resets its velocity and forces. Call this before UpdateController or
        /// the steering methods, because they all dereference body0.
        /// </summary>
        public void Initialize(JigLibX.Physics.Body body0)
        {
            this.EnableController();
            this.body0 = body0;
            init();
        }

        public void init()
        {
            force0 = new Vector3(0);
            torque0 = new Vector3(0);

            body0.Velocity = Vector3.Zero;
            body0.SetActive();

            this.isOnGround = true;
        }

        #region Update

        public override void UpdateController(float dt)
        {

            //damp angular velocity
            body0.AngularVelocity *= 0.98f;


            //a constant sort of lift which helps the vehicle to drive forward
            body0.AddBodyForce(Vector3.Right * Vector3.Dot(body0.Orientation.Left, body0.Velocity) * 25000f);

            //another 'lift' sort of thing which helps the vehicle to roll and not flip over so much
            body0.AddBodyForce(Vector3.Forward * Vector3.Dot(body0.Orientation.Backward, body0.Velocity) * 1000f);

            //more 'inertia' down force
            body0.AddBodyForce(Vector3.Down * Vector3.Dot(Vector3.Up, body0.Velocity) * 10000f);


            // While isOnGround is false, only the damping and the three velocity-dependent forces
            // above act; throttle, steering, stabilizing and queued impulses wait.
            if (!isOnGround) return;

            // Speed is compared as squared length against the squared cap, so no square root is
            // needed.
            if (force0 != Vector3.Zero && body0.Velocity.LengthSquared() < maxVelocity2*maxVelocity2)
            {
                //if controller is awake
                if (!body0.IsActive) body0.SetActive();

                //if tank is flying forward
                if (isInAir)
                    body0.AddBodyForce(force0*0.75f, upOffset * Vector3.Up);
            }

            if (isInAir)
                body0.AddBodyForce(verticalVelocity * Vector3.Up, 0.1f * Vector3.Up);

            body0.AddWorldForce(hover * Vector3.Up);


            // Angular speed is capped by maxRotation. torque1 replaces torque0 only when both
            // canThisTankFire and attackRun are true, and neither is applied unless isInAir.
            if ((torque0 != Vector3.Zero || torque1 != Vector3.Zero) && body0.AngularVelocity.LengthSquared() < maxRotation * maxRotation)
            {
                //if controller is awake 
                if (!body0.IsActive) body0.SetActive();

                //and tank is rotating
                if(isInAir)
                if (!canThisTankFire)
                    body0.AddBodyTorque(maxRot * torque0);
                else
                    if (attackRun)
                    body0.AddBodyTorque(maxRot * torque1);
                else
                        body0.AddBodyTorque(maxRot * torque0);
            }

            //stablize tank
             body0.AddBodyTorque(torqueStabalize);

             //for explosions
             if (impulsePosition != Vector3.Zero)
             {
                 // The impulse is applied once and then cleared. A zero impulsePosition means none
                 // is queued, so an impulse placed exactly at the world origin is never applied.
                 body0.ApplyWorldImpulse(impulseVelocity, impulsePosition);
                 body0.SetActive();
                 impulsePosition = Vector3.Zero;
                 impulseVelocity = Vector3.Zero;
             }

        }//update
        
        
        #endregion

        #region Steering Behaviors

        /// <summary>
        /// Turns by how far the target plus avoidVector lies to the body's right and adds torque to
        /// level roll and pitch. It then throttles in distance bands measured in multiples of
        /// minRange.
        /// </summary>
        public void destination(float minRange)
        {
            if (userDrive) return;

            maxVelocity2 = maxVelocity;

            //the distance 
            destinationPosition.Y = Position.Y;
            // Y was flattened above, so this is a horizontal distance; at zero (directly above
            // the target) there is no direction, and the heading term below stays 0.
            columnDistance = Vector3.Distance(Position, destinationPosition);

            //direction from enemy to target
            columnVector = columnDistance > 0 ? Vector3.Normalize(destinationPosition - Position) : Vector3.Zero;

            //when a tank hits another tank
            //give it a bonus turn in that direction
            collisionAlert = MathHelper.Lerp(collisionAlert, 0f, 0.1f);

            //the dot product ( rotation up or down )
            preAngle = columnVector + avoidVector == Vector3.Zero ? 0 : Vector3.Dot(body0.Orientation.Right, Vector3.Normalize(columnVector + avoidVector));
            // Both are 0 when the body is level; they feed torqueStabalize, which pushes the body
            // back upright.
            rollTilt = Vector3.Dot(body0.Orientation.Right, Vector3.Up);
            pitchTilt = Vector3.Dot(body0.Orientation.Forward, Vector3.Up);



            // After a collision, the turn toward the target is halved so the collisionAlert bonus
            // weighs more. That bonus falls by 10% per call, e.g. from 1 to 0.9.
            if(collisionAlert!=0)
                preAngle *= 0.5f;

            columnAngle = preAngle + collisionAlert;


            //rotational forces for the steering
            torque0 =
                Vector3.Up * 2f * tankInertia * columnAngle
                + Vector3.Forward * turnOffset * tankInertia * (preAngle + collisionAlert);
            torqueStabalize =
                Vector3.Forward * 1f * tankInertia * rollTilt
                + Vector3.Left * 1f * tankInertia * pitchTilt;
            

            force0 = Vector3.Zero;
            reachedDestination = false;
            tooClose = false;

            // With minRange 15: beyond 18.75, throttle while speed is under 10 (1.25*8). From 15
            // to 18.75 and from 10.5 to 15, throttle while under 8. At 10.5 or less there is no
            // throttle and reachedDestination is set.
            if (columnDistance > 1.25f * minRange)
            {
                if (body0.Velocity.LengthSquared() < 1.25f*maxThrottleSpeed*1.25f*maxThrottleSpeed)
                    force0 = Vector3.Backward * tankInertia;
            }
            else if (columnDistance > 1f * minRange)
            {
                if (body0.Velocity.LengthSquared() < maxThrottleSpeed * maxThrottleSpeed)
                    force0 = Vector3.Backward * tankInertia;
            }
            else if(columnDistance>0.7f*minRange)
            {
                if (body0.Velocity.LengthSquared() < maxThrottleSpeed * maxThrottleSpeed)
                    force0 = Vector3.Backward * tankInertia;
            }
            else
                if (columnDistance <= 0.5f * minRange)
                {
                    reachedDestination = true;
                }
                else
                {
                    reachedDestination = true;
                    force0 = Vector3.Zero;
                }

            maxRotation = 1.25f;
        }//destination()

        /// <summary>
        /// Backs away from a close target: within 0.4*minRange it pushes along Forward, otherwise
        /// it stops and sets reachedDestination. Unlike destination, it ignores userDrive and
        /// avoidVector and keeps the target's Y.
        /// </summary>
        public void destination2(float minRange)
        {

            //the distance 
            columnDistance = Vector3.Distance(Position, destinationPosition);

            //direction from enemy to target
            columnVector = columnDistance > 0 ? Vector3.Normalize(destinationPosition - Position) : Vector3.Zero;

            preAngle = Vector3.Dot(body0.Orientation.Right, columnVector);
            // proximity is +1 when the target is on the body's Backward side and -1 on the Forward
            // side; it is 0 when the target is exactly abeam or at the same point. It flips both
            // the turn and the push, so the body moves away from the target on either side.
            proximity = Math.Sign(Vector3.Dot(body0.Orientation.Backward, columnVector));

            // Smoothed turn that moves a quarter of the way to the new value each call, e.g. from
            // 0 toward 1 gives 0.25.
            columnAngle = MathHelper.Lerp(columnAngle, preAngle, 0.25f);

            //rotational forces for the steering
            torque0 = Vector3.Up * 1f * tankInertia * columnAngle * proximity;

            force0 = Vector3.Zero;
            reachedDestination = false;
            tooClose = false;

            if (columnDistance <= 0.4f * minRange)
            {
                tooClose = true;
                if (body0.Velocity.LengthSquared() < maxThrottleSpeed * maxThrottleSpeed)
                    force0 = 0.5f * Vector3.Forward * tankInertia * proximity;
            }
            else
            {
                reachedDestination = true;
                force0 = Vector3.Zero;
            }
        }//destination2()

        #endregion
    }//class HeloController : Controller
}//namespace Xbox360Game1
