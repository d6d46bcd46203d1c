// Stand-in for the JigLibX physics library: JigLibX.Physics.Body, a rigid body.
// Own code, written from the calls the game and its engine layer make.
using System;
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;

namespace JigLibX.Physics
{
    /// <summary>
    /// A rigid body whose centre of mass is Position. Orientation is a pure rotation (body to
    /// world, XNA row-vector convention); Velocity and AngularVelocity are in world space.
    /// </summary>
    public class Body
    {
        private Vector3 position;
        private Matrix orientation = Matrix.Identity;
        private Vector3 velocity, angularVelocity;
        internal Vector3 force, torque;
        // Forces added before an Integrate call act through all its sub-steps.
        internal Vector3 heldForce, heldTorque;
        private float mass = 1, invMass = 1;
        private Vector3 bodyInertia = Vector3.One, invBodyInertia = Vector3.One;
        private bool inertiaDirty = true;
        private bool immovable, active = true;
        internal bool enabled;
        internal float stillTime;

        public Body()
        {
        }

        public CollisionSkin CollisionSkin { get; set; }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Matrix Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                orientation.Translation = Vector3.Zero;
                orientation.M14 = orientation.M24 = orientation.M34 = 0;
                orientation.M44 = 1;
            }
        }

        /// <summary>Setting a non-zero velocity wakes the body.</summary>
        public Vector3 Velocity
        {
            get { return velocity; }
            set { velocity = value; if (value != Vector3.Zero) SetActive(); }
        }

        public Vector3 AngularVelocity
        {
            get { return angularVelocity; }
            set { angularVelocity = value; }
        }

        /// <summary>Setting the mass also sets the inertia, from the box that holds the skin's shapes.</summary>
        public float Mass
        {
            get { return mass; }
            set
            {
                mass = value;
                invMass = value > 0 ? 1 / value : 0;
                inertiaDirty = true;
            }
        }

        /// <summary>An immovable body never moves but still collides and can be hit by segments.</summary>
        public bool Immovable
        {
            get { return immovable; }
            set { immovable = value; }
        }

        /// <summary>An inactive body sleeps where it is until it is hit, pushed by a moving body or woken.</summary>
        public bool IsActive { get { return active; } }

        public void SetActive()
        {
            active = true;
            stillTime = 0;
        }

        public void SetInactive()
        {
            active = false;
            velocity = Vector3.Zero;
            angularVelocity = Vector3.Zero;
        }

        /// <summary>Places the body.</summary>
        public void MoveTo(Vector3 pos, Matrix orient)
        {
            Position = pos;
            Orientation = orient;
        }

        /// <summary>
        /// Puts the body and its skin into PhysicsSystem.CurrentPhysicsSystem (its body list and its
        /// CollisionSystem), so it is simulated and collides.
        /// </summary>
        public void EnableBody()
        {
            PhysicsSystem system = PhysicsSystem.CurrentPhysicsSystem;
            if (system != null) system.AddBody(this);
            enabled = true;
        }

        /// <summary>Takes the body out of the simulation; its skin no longer collides.</summary>
        public void DisableBody()
        {
            enabled = false;
        }

        public void AddWorldForce(Vector3 f)
        {
            force += f;
        }

        /// <summary>A world force at a world point.</summary>
        public void AddWorldForce(Vector3 f, Vector3 p)
        {
            force += f;
            torque += Vector3.Cross(p - position, f);
        }

        /// <summary>A force given in the body's frame, through the centre.</summary>
        public void AddBodyForce(Vector3 f)
        {
            force += Vector3.TransformNormal(f, orientation);
        }

        /// <summary>A force given in the body's frame, at a point given in the body's frame.</summary>
        public void AddBodyForce(Vector3 f, Vector3 p)
        {
            Vector3 wf = Vector3.TransformNormal(f, orientation);
            force += wf;
            torque += Vector3.Cross(Vector3.TransformNormal(p, orientation), wf);
        }

        /// <summary>A torque given in the body's frame.</summary>
        public void AddBodyTorque(Vector3 t)
        {
            torque += Vector3.TransformNormal(t, orientation);
        }

        /// <summary>Changes the velocities at once, as an impulse at a world point would.</summary>
        public void ApplyWorldImpulse(Vector3 impulse, Vector3 p)
        {
            if (immovable) return;
            velocity += impulse * invMass;
            angularVelocity += ApplyInvInertia(Vector3.Cross(p - position, impulse));
        }

        public void ClearForces()
        {
            force = torque = heldForce = heldTorque = Vector3.Zero;
        }

        /// <summary>True when the body moves under forces and contacts.</summary>
        internal bool Dynamic { get { return enabled && active && !immovable && invMass > 0; } }

        internal float InvMass { get { return Dynamic ? invMass : 0; } }

        internal void InertiaChanged()
        {
            inertiaDirty = true;
        }

        /// <summary>World inverse inertia applied to a world vector (zero for non-dynamic bodies).</summary>
        internal Vector3 InvInertiaWorld(Vector3 v)
        {
            if (!Dynamic) return Vector3.Zero;
            return ApplyInvInertia(v);
        }

        private Vector3 ApplyInvInertia(Vector3 v)
        {
            if (inertiaDirty) ComputeInertia();
            Vector3 local = new Vector3(Vector3.Dot(v, orientation.Right), Vector3.Dot(v, orientation.Up), Vector3.Dot(v, orientation.Backward));
            local *= invBodyInertia;
            return Vector3.TransformNormal(local, orientation);
        }

        /// <summary>Inertia of a solid box of this mass that holds all the skin's shapes.</summary>
        private void ComputeInertia()
        {
            inertiaDirty = false;
            Vector3 min = new Vector3(-0.5f), max = new Vector3(0.5f);
            if (CollisionSkin != null && CollisionSkin.Primitives.Count > 0)
            {
                min = new Vector3(float.MaxValue); max = new Vector3(float.MinValue);
                foreach (Primitive prim in CollisionSkin.Primitives)
                {
                    if (prim is Heightmap) continue;
                    Vector3 h = prim.HalfExtents;
                    Matrix o = prim.Orientation;
                    Vector3 e = new Vector3(
                        System.Math.Abs(o.M11) * h.X + System.Math.Abs(o.M21) * h.Y + System.Math.Abs(o.M31) * h.Z,
                        System.Math.Abs(o.M12) * h.X + System.Math.Abs(o.M22) * h.Y + System.Math.Abs(o.M32) * h.Z,
                        System.Math.Abs(o.M13) * h.X + System.Math.Abs(o.M23) * h.Y + System.Math.Abs(o.M33) * h.Z);
                    min = Vector3.Min(min, prim.Position - e);
                    max = Vector3.Max(max, prim.Position + e);
                }
                if (min.X > max.X) { min = new Vector3(-0.5f); max = new Vector3(0.5f); }
            }
            Vector3 s = max - min;
            s = Vector3.Max(s, new Vector3(0.01f));
            bodyInertia = mass / 12f * new Vector3(s.Y * s.Y + s.Z * s.Z, s.X * s.X + s.Z * s.Z, s.X * s.X + s.Y * s.Y);
            invBodyInertia = new Vector3(1 / bodyInertia.X, 1 / bodyInertia.Y, 1 / bodyInertia.Z);
        }

        /// <summary>One step of velocity from the gathered forces, gravity included.</summary>
        internal void IntegrateVelocity(float dt, Vector3 gravity)
        {
            if (!Dynamic) return;
            velocity += dt * (gravity + force * invMass);
            angularVelocity += dt * ApplyInvInertia(torque);
        }

        /// <summary>One step of position and orientation from the velocities.</summary>
        internal void IntegratePosition(float dt)
        {
            if (!Dynamic) return;
            position += dt * velocity;
            float w = angularVelocity.Length();
            if (w > 1e-9f)
            {
                Matrix o = orientation * Matrix.CreateFromAxisAngle(angularVelocity / w, w * dt);
                // Keep the axes unit length and square to each other.
                Vector3 right = Vector3.Normalize(o.Right);
                Vector3 up = Vector3.Normalize(o.Up - Vector3.Dot(o.Up, right) * right);
                o.Right = right;
                o.Up = up;
                o.Backward = Vector3.Cross(right, up);
                orientation = o;
            }
        }

        internal void MoveBy(Vector3 d)
        {
            position += d;
        }

        internal void AddVelocity(Vector3 dv, Vector3 dw)
        {
            velocity += dv;
            angularVelocity += dw;
        }
    }
}
