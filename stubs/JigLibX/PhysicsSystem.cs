// Stand-in for the JigLibX physics library: JigLibX.Physics.PhysicsSystem, the world and its step.
// Own code, written from the calls the game and its engine layer make; a small impulse-based
// rigid-body simulation, not the library's algorithms.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Collision;

namespace JigLibX.Physics
{
    public class PhysicsSystem
    {
        public static PhysicsSystem CurrentPhysicsSystem { get; set; }

        private const float MaxStep = 1f / 240f;
        private const int MaxSubSteps = 16;
        private const int Iterations = 8;
        private const float Restitution = 0.2f, Friction = 0.5f;
        private const float Slop = 0.01f, Baumgarte = 0.2f, MaxPushSpeed = 3f;
        private const float SleepSpeed = 0.1f, SleepTime = 1f, WakeSpeed = 0.5f;

        private readonly List<Body> bodies = new List<Body>();
        private readonly List<Controller> controllers = new List<Controller>();
        private readonly object sync = new object();
        private readonly Dictionary<long, bool> answers = new Dictionary<long, bool>();
        private readonly Dictionary<CollisionSkin, int> skinIds = new Dictionary<CollisionSkin, int>();

        public PhysicsSystem()
        {
            CollisionSystem = new CollisionSystem();
            CurrentPhysicsSystem = this;
        }

        /// <summary>
        /// JigLibX leaves the collision system for the caller to assign through a public setter,
        /// and it is null until then. This stub builds its own CollisionSystem in the constructor
        /// and keeps the setter private.
        /// </summary>
        public CollisionSystem CollisionSystem { get; private set; }

        /// <summary>
        /// JigLibX exposes Gravity as a public property. Here it is an internal field, so code
        /// outside this assembly cannot change gravity.
        /// </summary>
        internal Vector3 Gravity = new Vector3(0, -9.81f, 0);

        public void AddController(Controller c)
        {
            lock (sync) if (!controllers.Contains(c)) controllers.Add(c);
        }

        /// <summary>Adds the body to the step and its skin to the collision system.</summary>
        internal void AddBody(Body b)
        {
            lock (sync) if (!bodies.Contains(b)) bodies.Add(b);
            if (b.CollisionSkin != null && CollisionSystem != null) CollisionSystem.AddCollisionSkin(b.CollisionSkin);
        }

        public bool RemoveBody(Body b)
        {
            lock (sync) return bodies.Remove(b);
        }

        // Time given to Integrate and not yet stepped: the world advances in whole steps of MaxStep,
        // so controllers, which act once a step, act as often however often Integrate is called.
        private float unstepped;

        /// <summary>
        /// JigLibX advances the world by dt in one step. This stub instead banks dt and runs fixed
        /// steps of MaxStep, at most MaxSubSteps of them a call, and drops any time beyond that
        /// cap. A dt smaller than MaxStep moves nothing until enough time has built up.
        /// </summary>
        public void Integrate(float dt)
        {
            if (!(dt > 0)) return;
            unstepped = System.Math.Min(unstepped + dt, MaxSubSteps * MaxStep);
            int n = (int)(unstepped / MaxStep);
            if (n == 0) return;
            unstepped -= n * MaxStep;
            float h = MaxStep;
            Body[] bodyArr;
            Controller[] controllerArr;
            lock (sync)
            {
                bodyArr = bodies.ToArray();
                controllerArr = controllers.ToArray();
            }
            answers.Clear();
            skinIds.Clear();
            List<Contact> contacts = new List<Contact>();
            foreach (Body b in bodyArr)
            {
                b.heldForce = b.force;
                b.heldTorque = b.torque;
            }
            for (int step = 0; step < n; step++)
            {
                foreach (Controller c in controllerArr)
                    if (c.enabled) c.UpdateController(h);
                foreach (Body b in bodyArr)
                    b.IntegrateVelocity(h, Gravity);
                contacts.Clear();
                FindContacts(contacts);
                Solve(contacts, h);
                foreach (Body b in bodyArr)
                {
                    b.IntegratePosition(h);
                    b.force = b.heldForce;
                    b.torque = b.heldTorque;
                    if (b.Dynamic)
                    {
                        if (b.Velocity.Length() < SleepSpeed && b.AngularVelocity.Length() < SleepSpeed)
                        {
                            b.stillTime += h;
                            if (b.stillTime > SleepTime) b.SetInactive();
                        }
                        else b.stillTime = 0;
                    }
                }
            }
            foreach (Body b in bodyArr) b.ClearForces();
        }

        private int SkinId(CollisionSkin s)
        {
            int id;
            if (!skinIds.TryGetValue(s, out id)) { id = skinIds.Count; skinIds[s] = id; }
            return id;
        }

        /// <summary>Finds the contacts of this sub-step, runs the callbacks and wakes touched sleepers.</summary>
        private void FindContacts(List<Contact> contacts)
        {
            if (CollisionSystem == null) return;
            List<CollisionSystem.Posed> ground = new List<CollisionSystem.Posed>();
            List<CollisionSystem.Posed> others = new List<CollisionSystem.Posed>();
            foreach (CollisionSkin skin in CollisionSystem.Snapshot())
            {
                if (skin.Owner != null && !skin.Owner.enabled) continue;
                CollisionSystem.Posed p = CollisionSystem.Pose(skin);
                if (p.IsGround) ground.Add(p); else others.Add(p);
            }
            // Sweep along X over the bounding spheres.
            others.Sort((x, y) => (x.Centre.X - x.Radius).CompareTo(y.Centre.X - y.Radius));
            List<Contact> pair = new List<Contact>();
            for (int i = 0; i < others.Count; i++)
            {
                CollisionSystem.Posed a = others[i];
                bool aMoves = a.Body != null && a.Body.Dynamic;
                if (aMoves)
                    foreach (CollisionSystem.Posed g in ground)
                        Pair(a, g, pair, contacts);
                for (int j = i + 1; j < others.Count; j++)
                {
                    CollisionSystem.Posed b = others[j];
                    if (b.Centre.X - b.Radius > a.Centre.X + a.Radius) break;
                    if (a.Body == b.Body) continue;
                    bool bMoves = b.Body != null && b.Body.Dynamic;
                    if (!aMoves && !bMoves) continue;
                    if (Vector3.DistanceSquared(a.Centre, b.Centre) > (a.Radius + b.Radius) * (a.Radius + b.Radius)) continue;
                    if (aMoves) Pair(a, b, pair, contacts); else Pair(b, a, pair, contacts);
                }
            }
        }

        private void Pair(CollisionSystem.Posed a, CollisionSystem.Posed b, List<Contact> pair, List<Contact> contacts)
        {
            pair.Clear();
            CollisionSystem.Collide(a, b, pair);
            if (pair.Count == 0) return;
            int ia = SkinId(a.Skin), ib = SkinId(b.Skin);
            long key = ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
            bool respond;
            if (!answers.TryGetValue(key, out respond))
            {
                bool ra = a.Skin.RunCallbacks(b.Skin);
                bool rb = b.Skin.RunCallbacks(a.Skin);
                respond = ra && rb;
                answers[key] = respond;
            }
            if (!respond) return;
            // The callbacks may have stopped either body.
            Body ba = a.Body, bb = b.Body;
            bool da = ba != null && ba.Dynamic, db = bb != null && bb.Dynamic;
            if (da && !db) Wake(bb, ba);
            else if (db && !da) Wake(ba, bb);
            if ((ba == null || !ba.Dynamic) && (bb == null || !bb.Dynamic)) return;
            contacts.AddRange(pair);
        }

        /// <summary>A sleeping movable body wakes when a body moving faster than WakeSpeed touches it.</summary>
        private static void Wake(Body sleeper, Body mover)
        {
            if (sleeper != null && sleeper.enabled && !sleeper.Immovable && !sleeper.IsActive && mover.Velocity.Length() > WakeSpeed)
                sleeper.SetActive();
        }

        private static Vector3 PointVelocity(Body b, Vector3 r)
        {
            if (b == null) return Vector3.Zero;
            return b.Velocity + Vector3.Cross(b.AngularVelocity, r);
        }

        private static void ApplyImpulse(Contact c, Vector3 p)
        {
            if (c.A != null && c.A.Dynamic)
                c.A.AddVelocity(p * c.A.InvMass, c.A.InvInertiaWorld(Vector3.Cross(c.RA, p)));
            if (c.B != null && c.B.Dynamic)
                c.B.AddVelocity(-p * c.B.InvMass, c.B.InvInertiaWorld(Vector3.Cross(c.RB, -p)));
        }

        private static float MassAlong(Contact c, Vector3 d)
        {
            float k = 0;
            if (c.A != null && c.A.Dynamic)
                k += c.A.InvMass + Vector3.Dot(d, Vector3.Cross(c.A.InvInertiaWorld(Vector3.Cross(c.RA, d)), c.RA));
            if (c.B != null && c.B.Dynamic)
                k += c.B.InvMass + Vector3.Dot(d, Vector3.Cross(c.B.InvInertiaWorld(Vector3.Cross(c.RB, d)), c.RB));
            return k;
        }

        /// <summary>Sequential impulses: non-penetration with restitution and a push-out, then Coulomb friction.</summary>
        private static void Solve(List<Contact> contacts, float h)
        {
            foreach (Contact c in contacts)
            {
                c.RA = c.A != null ? c.Point - c.A.Position : Vector3.Zero;
                c.RB = c.B != null ? c.Point - c.B.Position : Vector3.Zero;
                c.MassN = MassAlong(c, c.Normal);
                float vn = Vector3.Dot(PointVelocity(c.A, c.RA) - PointVelocity(c.B, c.RB), c.Normal);
                float target = vn < -1f ? -Restitution * vn : 0;
                float push = System.Math.Min(MaxPushSpeed, Baumgarte * System.Math.Max(0, c.Depth - Slop) / h);
                c.TargetVn = System.Math.Max(target, push);
                c.Pn = 0;
                c.Pt = Vector3.Zero;
            }
            for (int it = 0; it < Iterations; it++)
            {
                foreach (Contact c in contacts)
                {
                    if (c.MassN <= 0) continue;
                    Vector3 vrel = PointVelocity(c.A, c.RA) - PointVelocity(c.B, c.RB);
                    float vn = Vector3.Dot(vrel, c.Normal);
                    float pn = System.Math.Max(0, c.Pn + (c.TargetVn - vn) / c.MassN);
                    ApplyImpulse(c, c.Normal * (pn - c.Pn));
                    c.Pn = pn;

                    vrel = PointVelocity(c.A, c.RA) - PointVelocity(c.B, c.RB);
                    Vector3 vt = vrel - Vector3.Dot(vrel, c.Normal) * c.Normal;
                    float speed = vt.Length();
                    if (speed < 1e-6f) continue;
                    Vector3 t = vt / speed;
                    float kt = MassAlong(c, t);
                    if (kt <= 0) continue;
                    Vector3 pt = c.Pt - t * (speed / kt);
                    float max = Friction * c.Pn;
                    if (pt.Length() > max) pt = pt * (max / pt.Length());
                    ApplyImpulse(c, pt - c.Pt);
                    c.Pt = pt;
                }
            }
        }
    }
}
