// Stand-in for the JigLibX physics library: JigLibX.Collision.CollisionSystem (the skins that
// collide, contact finding and segment queries). Own code, written from the calls the game and
// its engine layer make.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    /// <summary>One touching point: pushing A along +Normal (and B along -Normal) separates them.</summary>
    internal class Contact
    {
        public Body A, B;
        public Vector3 Point, Normal;
        public float Depth;
        public Vector3 RA, RB;
        public float MassN, TargetVn, Pn;
        public Vector3 Pt;
    }

    /// <summary>
    /// JigLibX's CollisionSystem is abstract, with grid, brute-force and sweep-and-prune subclasses
    /// to choose from. This stub is one concrete class instead: SegmentIntersect tries every skin,
    /// and contact finding is driven from PhysicsSystem by a sweep along X.
    /// </summary>
    public class CollisionSystem
    {
        private readonly List<CollisionSkin> skins = new List<CollisionSkin>();
        internal readonly object sync = new object();

        public CollisionSystem()
        {
        }

        /// <summary>
        /// In JigLibX AddCollisionSkin is public. Here it is internal, so code outside this
        /// assembly cannot call it, and skins arrive only through PhysicsSystem.AddBody.
        /// </summary>
        internal void AddCollisionSkin(CollisionSkin skin)
        {
            lock (sync) if (!skins.Contains(skin)) skins.Add(skin);
        }

        public bool RemoveCollisionSkin(CollisionSkin skin)
        {
            lock (sync) return skins.Remove(skin);
        }

        internal CollisionSkin[] Snapshot()
        {
            lock (sync) return skins.ToArray();
        }

        private static bool Takes(CollisionSkin skin)
        {
            return skin != null && (skin.Owner == null || skin.Owner.enabled);
        }

        /// <summary>
        /// The closest hit of the segment with the shapes of the skins pred considers. fracOut is
        /// the hit's place along the segment (0 at Origin, 1 at Origin + Delta). With no hit it
        /// answers false and skinOut is null.
        /// </summary>
        public bool SegmentIntersect(out float fracOut, out CollisionSkin skinOut, out Vector3 posOut, out Vector3 normalOut, Segment seg, CollisionSkinPredicate1 pred)
        {
            fracOut = float.MaxValue;
            skinOut = null;
            posOut = Vector3.Zero;
            normalOut = Vector3.Zero;
            foreach (CollisionSkin skin in Snapshot())
            {
                if (!Takes(skin) || (pred != null && !pred.ConsiderSkin(skin))) continue;
                foreach (Primitive prim in skin.Primitives.ToArray())
                {
                    if (prim == null) continue;
                    Vector3 c; Matrix o;
                    skin.WorldPose(prim, out c, out o);
                    if (!(prim is Heightmap) && DistanceToSegment(c, seg) > prim.BoundRadius) continue;
                    float t; Vector3 n;
                    if (prim.SegmentHit(seg, c, o, out t, out n) && t < fracOut)
                    {
                        fracOut = t;
                        skinOut = skin;
                        posOut = seg.GetPoint(t);
                        normalOut = n;
                    }
                }
            }
            return skinOut != null;
        }

        private static float DistanceToSegment(Vector3 p, Segment seg)
        {
            float l = seg.Delta.LengthSquared();
            float t = l > 0 ? MathHelper.Clamp(Vector3.Dot(p - seg.Origin, seg.Delta) / l, 0, 1) : 0;
            return Vector3.Distance(p, seg.GetPoint(t));
        }

        #region Contact finding

        /// <summary>A skin's shapes posed in world space for one sub-step.</summary>
        internal class Posed
        {
            public CollisionSkin Skin;
            public Body Body;
            public Primitive[] Prims;
            public Vector3[] Centres;
            public Matrix[] Orients;
            public Vector3 Centre;
            public float Radius;
            public bool IsGround;
        }

        internal static Posed Pose(CollisionSkin skin)
        {
            Posed p = new Posed { Skin = skin, Body = skin.Owner };
            p.Prims = skin.Primitives.ToArray();
            // The game may empty a skin from its own thread while a step runs.
            if (Array.IndexOf(p.Prims, null) >= 0) p.Prims = Array.FindAll(p.Prims, x => x != null);
            p.Centres = new Vector3[p.Prims.Length];
            p.Orients = new Matrix[p.Prims.Length];
            p.Centre = skin.Owner != null ? skin.Owner.Position : Vector3.Zero;
            for (int i = 0; i < p.Prims.Length; i++)
            {
                skin.WorldPose(p.Prims[i], out p.Centres[i], out p.Orients[i]);
                if (p.Prims[i] is Heightmap) { p.IsGround = true; continue; }
                p.Radius = System.Math.Max(p.Radius, Vector3.Distance(p.Centres[i], p.Centre) + p.Prims[i].BoundRadius);
            }
            return p;
        }

        /// <summary>Adds the contacts between two posed skins; a is the moving one.</summary>
        internal static void Collide(Posed a, Posed b, List<Contact> contacts)
        {
            for (int i = 0; i < a.Prims.Length; i++)
            {
                if (a.Prims[i] is Heightmap) continue;
                for (int j = 0; j < b.Prims.Length; j++)
                {
                    Primitive pb = b.Prims[j];
                    if (pb is Heightmap)
                    {
                        Ground(a.Body, a.Prims[i], a.Centres[i], a.Orients[i], b.Body, (Heightmap)pb, contacts);
                        continue;
                    }
                    if (Vector3.Distance(a.Centres[i], b.Centres[j]) > a.Prims[i].BoundRadius + pb.BoundRadius) continue;
                    Shapes(a.Body, a.Prims[i], a.Centres[i], a.Orients[i], b.Body, pb, b.Centres[j], b.Orients[j], contacts);
                }
            }
        }

        private static void Add(List<Contact> contacts, Body a, Body b, Vector3 point, Vector3 normal, float depth)
        {
            contacts.Add(new Contact { A = a, B = b, Point = point, Normal = normal, Depth = depth });
        }

        /// <summary>The sample spheres standing for a shape against the ground and boxes.</summary>
        private static int Samples(Primitive p, Vector3 c, Matrix o, Vector3[] pts, out float radius)
        {
            if (p is Sphere) { radius = ((Sphere)p).Radius; pts[0] = c; return 1; }
            if (p is Capsule)
            {
                Capsule cap = (Capsule)p;
                radius = cap.Radius;
                int n = System.Math.Min(pts.Length, (int)System.Math.Ceiling(cap.Length / cap.Radius) + 1);
                if (n < 2) n = 2;
                for (int k = 0; k < n; k++)
                    pts[k] = c + o.Up * (cap.Length * ((float)k / (n - 1) - 0.5f));
                return n;
            }
            // A box: its 8 corners.
            radius = 0;
            Vector3 h = ((Box)p).SideLengths * 0.5f;
            int m = 0;
            for (int x = -1; x <= 1; x += 2)
                for (int y = -1; y <= 1; y += 2)
                    for (int z = -1; z <= 1; z += 2)
                        pts[m++] = c + o.Right * (x * h.X) + o.Up * (y * h.Y) + o.Backward * (z * h.Z);
            return m;
        }

        [ThreadStatic] private static Vector3[] scratch, boxScratch;

        private static void Ground(Body a, Primitive p, Vector3 c, Matrix o, Body ground, Heightmap map, List<Contact> contacts)
        {
            if (scratch == null) scratch = new Vector3[24];
            float r;
            int n = Samples(p, c, o, scratch, out r);
            for (int k = 0; k < n; k++)
            {
                Vector3 s = scratch[k], normal;
                float h = map.GetHeight(s.X, s.Z, out normal);
                float depth = (h - s.Y) * normal.Y + r;
                if (depth > 0)
                    Add(contacts, a, ground, s - normal * r, normal, depth);
            }
        }

        private static void Shapes(Body a, Primitive pa, Vector3 ca, Matrix oa, Body b, Primitive pb, Vector3 cb, Matrix ob, List<Contact> contacts)
        {
            if (pa is Box && pb is Box)
            {
                BoxBox(a, (Box)pa, ca, oa, b, (Box)pb, cb, ob, contacts);
                return;
            }
            if (pb is Box) { BoxPoints(a, pa, ca, oa, b, (Box)pb, cb, ob, contacts, false); return; }
            if (pa is Box) { BoxPoints(b, pb, cb, ob, a, (Box)pa, ca, oa, contacts, true); return; }
            // Spheres and capsules: closest points of their axis segments (a sphere is a segment of length 0).
            Vector3 a0, a1, b0, b1;
            float ra = Axis(pa, ca, oa, out a0, out a1), rb = Axis(pb, cb, ob, out b0, out b1);
            Vector3 qa, qb;
            ClosestSegmentPoints(a0, a1, b0, b1, out qa, out qb);
            Vector3 d = qa - qb;
            float dist = d.Length();
            if (dist >= ra + rb) return;
            Vector3 normal = dist > 1e-6f ? d / dist : Vector3.Up;
            Add(contacts, a, b, qb + normal * (rb - (ra + rb - dist) * 0.5f), normal, ra + rb - dist);
        }

        private static float Axis(Primitive p, Vector3 c, Matrix o, out Vector3 p0, out Vector3 p1)
        {
            if (p is Capsule)
            {
                Capsule cap = (Capsule)p;
                p0 = c - o.Up * (cap.Length * 0.5f);
                p1 = c + o.Up * (cap.Length * 0.5f);
                return cap.Radius;
            }
            p0 = p1 = c;
            return ((Sphere)p).Radius;
        }

        private static void ClosestSegmentPoints(Vector3 p0, Vector3 p1, Vector3 q0, Vector3 q1, out Vector3 a, out Vector3 b)
        {
            Vector3 d1 = p1 - p0, d2 = q1 - q0, r = p0 - q0;
            float aa = d1.LengthSquared(), ee = d2.LengthSquared(), f = Vector3.Dot(d2, r);
            float s, t;
            if (aa < 1e-9f && ee < 1e-9f) { s = t = 0; }
            else if (aa < 1e-9f) { s = 0; t = MathHelper.Clamp(f / ee, 0, 1); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (ee < 1e-9f) { t = 0; s = MathHelper.Clamp(-c / aa, 0, 1); }
                else
                {
                    float bb = Vector3.Dot(d1, d2), denom = aa * ee - bb * bb;
                    s = denom > 1e-9f ? MathHelper.Clamp((bb * f - c * ee) / denom, 0, 1) : 0;
                    t = (bb * s + f) / ee;
                    if (t < 0) { t = 0; s = MathHelper.Clamp(-c / aa, 0, 1); }
                    else if (t > 1) { t = 1; s = MathHelper.Clamp((bb - c) / aa, 0, 1); }
                }
            }
            a = p0 + d1 * s;
            b = q0 + d2 * t;
        }

        private static Vector3 AxisOf(Matrix o, int k)
        {
            return k == 0 ? o.Right : k == 1 ? o.Up : o.Backward;
        }

        private static float Get(Vector3 v, int k)
        {
            return k == 0 ? v.X : k == 1 ? v.Y : v.Z;
        }

        /// <summary>Half width of a box along a direction.</summary>
        private static float Reach(Vector3 h, Matrix o, Vector3 d)
        {
            return h.X * System.Math.Abs(Vector3.Dot(o.Right, d)) + h.Y * System.Math.Abs(Vector3.Dot(o.Up, d)) + h.Z * System.Math.Abs(Vector3.Dot(o.Backward, d));
        }

        /// <summary>
        /// Box against box: the face axis of least overlap separates them; the corners of the other
        /// box that lie past that face (and within its sides) are the contacts.
        /// </summary>
        private static void BoxBox(Body a, Box pa, Vector3 ca, Matrix oa, Body b, Box pb, Vector3 cb, Matrix ob, List<Contact> contacts)
        {
            Vector3 ha = pa.SideLengths * 0.5f, hb = pb.SideLengths * 0.5f;
            Vector3 d = ca - cb;
            float best = float.MaxValue;
            int bestAxis = 0;
            for (int k = 0; k < 6; k++)
            {
                Vector3 u = k < 3 ? AxisOf(oa, k) : AxisOf(ob, k - 3);
                float overlap = Reach(ha, oa, u) + Reach(hb, ob, u) - System.Math.Abs(Vector3.Dot(d, u));
                if (overlap <= 0) return;
                if (overlap < best - 1e-4f) { best = overlap; bestAxis = k; }
            }
            bool faceOfB = bestAxis >= 3;
            int axis = bestAxis % 3;
            // The reference box owns the face; the incident box's corners are tested against it.
            Vector3 cr = faceOfB ? cb : ca, ci = faceOfB ? ca : cb, hr = faceOfB ? hb : ha, hi = faceOfB ? ha : hb;
            Matrix orr = faceOfB ? ob : oa, oi = faceOfB ? oa : ob;
            Vector3 u0 = AxisOf(orr, axis);
            // n points from the reference box toward the incident one.
            Vector3 n = Vector3.Dot(ci - cr, u0) >= 0 ? u0 : -u0;
            float face = Get(hr, axis);
            bool found = false;
            for (int x = -1; x <= 1; x += 2)
                for (int y = -1; y <= 1; y += 2)
                    for (int z = -1; z <= 1; z += 2)
                    {
                        Vector3 p = ci + oi.Right * (x * hi.X) + oi.Up * (y * hi.Y) + oi.Backward * (z * hi.Z);
                        Vector3 rel = p - cr;
                        float depth = face - Vector3.Dot(rel, n);
                        if (depth <= 0) continue;
                        bool inside = true;
                        for (int k = 0; k < 3 && inside; k++)
                            if (k != axis && System.Math.Abs(Vector3.Dot(rel, AxisOf(orr, k))) > Get(hr, k) + 0.05f) inside = false;
                        if (!inside) continue;
                        if (faceOfB) Add(contacts, a, b, p, n, depth);
                        else Add(contacts, a, b, p, -n, depth);
                        found = true;
                    }
            if (found) return;
            // The incident face overhangs the reference face: the reference corners inside the incident box.
            for (int x = -1; x <= 1; x += 2)
                for (int y = -1; y <= 1; y += 2)
                    for (int z = -1; z <= 1; z += 2)
                    {
                        Vector3 q = cr + orr.Right * (x * hr.X) + orr.Up * (y * hr.Y) + orr.Backward * (z * hr.Z);
                        Vector3 rel = q - ci;
                        if (System.Math.Abs(Vector3.Dot(rel, oi.Right)) > hi.X + 0.05f || System.Math.Abs(Vector3.Dot(rel, oi.Up)) > hi.Y + 0.05f
                            || System.Math.Abs(Vector3.Dot(rel, oi.Backward)) > hi.Z + 0.05f) continue;
                        float depth = Vector3.Dot(rel, n) + Reach(hi, oi, n);
                        if (depth <= 0) continue;
                        if (faceOfB) Add(contacts, a, b, q, n, depth);
                        else Add(contacts, a, b, q, -n, depth);
                    }
        }

        /// <summary>
        /// Contacts of a shape (as its sample spheres, or a box's corner and edge points) against a
        /// box. flip says the shape belongs to the B side of the pair, so normals turn round.
        /// </summary>
        private static void BoxPoints(Body a, Primitive pa, Vector3 ca, Matrix oa, Body b, Box box, Vector3 cb, Matrix ob, List<Contact> contacts, bool flip)
        {
            if (boxScratch == null) boxScratch = new Vector3[24];
            Vector3[] pts = boxScratch;
            float r;
            int n = Samples(pa, ca, oa, pts, out r);
            Vector3 h = box.SideLengths * 0.5f;
            for (int k = 0; k < n; k++)
            {
                Vector3 rel = pts[k] - cb;
                Vector3 l = new Vector3(Vector3.Dot(rel, ob.Right), Vector3.Dot(rel, ob.Up), Vector3.Dot(rel, ob.Backward));
                Vector3 q = Vector3.Clamp(l, -h, h);
                Vector3 normal, point;
                float depth;
                if (q != l)
                {
                    // Outside: the nearest point of the box.
                    Vector3 d = l - q;
                    float dist = d.Length();
                    if (dist >= r || dist <= 0) continue;
                    Vector3 nl = d / dist;
                    normal = ob.Right * nl.X + ob.Up * nl.Y + ob.Backward * nl.Z;
                    point = cb + ob.Right * q.X + ob.Up * q.Y + ob.Backward * q.Z;
                    depth = r - dist;
                }
                else
                {
                    // Inside: out through the nearest face.
                    Vector3 gap = h - new Vector3(System.Math.Abs(l.X), System.Math.Abs(l.Y), System.Math.Abs(l.Z));
                    if (gap.X <= gap.Y && gap.X <= gap.Z) { normal = ob.Right * System.Math.Sign(l.X == 0 ? 1 : l.X); depth = gap.X; }
                    else if (gap.Y <= gap.Z) { normal = ob.Up * System.Math.Sign(l.Y == 0 ? 1 : l.Y); depth = gap.Y; }
                    else { normal = ob.Backward * System.Math.Sign(l.Z == 0 ? 1 : l.Z); depth = gap.Z; }
                    depth += r;
                    point = pts[k];
                }
                if (flip) Add(contacts, b, a, point, -normal, depth);
                else Add(contacts, a, b, point, normal, depth);
            }
        }

        #endregion
    }
}
