/*
 * Advances a body one step per Update call. Acceleration builds velocity, and gravity builds a
 * separate gravity velocity. Velocity is then clamped and slowed by friction before both move the
 * position. Gravity velocity is neither clamped nor slowed, so a fall keeps speeding up until
 * ResetYPosition clears it.
 */
using Microsoft.Xna.Framework;
using System;

namespace Xbox360Game1
{
    public class Motion
    {
        public Vector3 PositionVector;
        public Vector3 VelocityVector;
        public Vector3 InitialVelocityVector;
        public Vector3 AccelerationVector;
        public Vector3 FrictionVector;
        public Vector3 GravityVector;
        public Vector3 GravityVelocityVector;
        public Vector3 FinalVelocity;
        public Vector3 FinalFriction;
        public Vector3 FinalAcceleration;
        public float MaxVelocity;
        public float MinVelocity;
        public Matrix Rotation = Matrix.Identity;

        public float XRotation = 0;
        public float YRotation = 0;
        public float ZRotation = 0;

        public float XRotationVelocity = 0;
        public float YRotationVelocity = 0;
        public float ZRotationVelocity = 0;

        public Motion(Vector3 position, Vector3 velocity, Vector3 acceleration, float minV, float maxV, Vector3 friction, Vector3 gravity)
        {
            FrictionVector = friction;
            GravityVector = gravity;
            GravityVelocityVector = Vector3.Zero;
            PositionVector = position;
            VelocityVector = velocity;
            // Vector3 is a struct, so this keeps the starting velocity as VelocityVector changes.
            InitialVelocityVector = VelocityVector;
            AccelerationVector = acceleration;
            MaxVelocity = maxV;
            MinVelocity = minV;
            FinalVelocity = Vector3.Zero;
            FinalAcceleration = Vector3.Zero;
            FinalFriction = Vector3.Zero;
        }

        public void ResetYPosition(float value)
        {
            PositionVector.Y = value;
            // Zeroing only the gravity Y speed restarts the fall from rest, e.g. after snapping
            // the body to ground height.
            GravityVelocityVector.Y = -0;
        }

        public void Update()
        {
            VelocityVector += AccelerationVector;
            GravityVelocityVector += GravityVector;

            // Clamping to ±MaxVelocity comes before friction, so the resulting speed can sit up to
            // one friction amount below the cap.
            VelocityVector.X = MathHelper.Clamp(VelocityVector.X, -MaxVelocity, MaxVelocity);
            VelocityVector.Y = MathHelper.Clamp(VelocityVector.Y, -MaxVelocity, MaxVelocity);
            VelocityVector.Z = MathHelper.Clamp(VelocityVector.Z, -MaxVelocity, MaxVelocity);

            // Friction pulls each axis toward zero and stops it rather than reversing it. With
            // friction 0.5, an X of 3 becomes 2.5, -3 becomes -2.5, and 0.3 becomes 0.
            if (Math.Abs(VelocityVector.X) < Math.Abs(FrictionVector.X))
                VelocityVector.X = 0;
            else
                VelocityVector.X -= Math.Sign(VelocityVector.X) * FrictionVector.X;

            if (Math.Abs(VelocityVector.Y) < Math.Abs(FrictionVector.Y)) VelocityVector.Y = 0;
            else VelocityVector.Y -= Math.Sign(VelocityVector.Y) * FrictionVector.Y;

            if (Math.Abs(VelocityVector.Z) < Math.Abs(FrictionVector.Z)) VelocityVector.Z = 0;
            else VelocityVector.Z -= Math.Sign(VelocityVector.Z) * FrictionVector.Z;

            // Unrotated velocity moves 1.25 times as far as rotated velocity. Velocity (2,0,0)
            // with gravity velocity (0,-0.1,0) adds (2.5,-0.1,0).
            if (Rotation == Matrix.Identity) PositionVector += 1.25f*VelocityVector + GravityVelocityVector;
            else PositionVector += Vector3.Transform(VelocityVector, Rotation) + GravityVelocityVector;

            // These angles only accumulate here; Update does not build Rotation from them.
            XRotation += XRotationVelocity;
            YRotation += YRotationVelocity;
            ZRotation += ZRotationVelocity;
        }
    }
}
