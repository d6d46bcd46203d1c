// Stand-in for the JigLibX physics library: JigLibX.Geometry (the collision primitives and Segment).
// Own code, written from the calls the game and its engine layer make.
// Sphere, Box and Capsule are given in the owner body's frame; a Heightmap is given in world space.
using System;
using Microsoft.Xna.Framework;

namespace JigLibX.Geometry
{
    /// <summary>A line segment from Origin to Origin + Delta.</summary>
    public struct Segment
    {
        public Vector3 Origin;
        public Vector3 Delta;

        public Segment(Vector3 origin, Vector3 delta)
        {
            Origin = origin;
            Delta = delta;
        }

        internal Vector3 GetPoint(float t)
        {
            return Origin + t * Delta;
        }
    }

    /// <summary>A collision shape held by a CollisionSkin.</summary>
    public abstract class Primitive
    {
        /// <summary>Local position of the shape's centre in its body's frame.</summary>
        public Vector3 Position { get; set; }

        /// <summary>Local orientation in its body's frame (a pure rotation).</summary>
        internal Matrix Orientation = Matrix.Identity;

        /// <summary>Radius of a sphere about Position that holds the whole shape.</summary>
        internal abstract float BoundRadius { get; }

        /// <summary>Half extents of the box about Position, in the primitive's own axes, that holds the shape.</summary>
        internal abstract Vector3 HalfExtents { get; }

        public abstract float GetVolume();

        /// <summary>Closest hit of a world segment with this shape posed at (centre, orient) in world space.</summary>
        internal abstract bool SegmentHit(Segment seg, Vector3 centre, Matrix orient, out float frac, out Vector3 normal);

        /// <summary>Hit of a segment against a sphere; a segment starting inside does not hit.</summary>
        internal static bool SphereHit(Segment seg, Vector3 centre, float radius, out float frac, out Vector3 normal)
        {
            frac = 0; normal = Vector3.Up;
            Vector3 m = seg.Origin - centre;
            float a = seg.Delta.LengthSquared();
            float b = Vector3.Dot(m, seg.Delta);
            float c = m.LengthSquared() - radius * radius;
            if (a <= 0 || c <= 0) return false;
            float disc = b * b - a * c;
            if (disc < 0 || b >= 0) return false;
            float t = (-b - (float)System.Math.Sqrt(disc)) / a;
            if (t < 0 || t > 1) return false;
            frac = t;
            normal = Vector3.Normalize(seg.GetPoint(t) - centre);
            return true;
        }
    }

    public class Sphere : Primitive
    {
        internal float Radius;

        public Sphere(Vector3 position, float radius)
        {
            Position = position;
            Radius = radius;
        }

        internal override float BoundRadius { get { return Radius; } }
        internal override Vector3 HalfExtents { get { return new Vector3(Radius); } }
        public override float GetVolume() { return 4f / 3f * MathHelper.Pi * Radius * Radius * Radius; }

        internal override bool SegmentHit(Segment seg, Vector3 centre, Matrix orient, out float frac, out Vector3 normal)
        {
            return SphereHit(seg, centre, Radius, out frac, out normal);
        }
    }

    /// <summary>A box centred on Position, its edges SideLengths long along the axes of Orientation.</summary>
    public class Box : Primitive
    {
        internal Vector3 SideLengths;

        public Box(Vector3 position, Matrix orientation, Vector3 sideLengths)
        {
            Position = position;
            Orientation = orientation;
            SideLengths = sideLengths;
        }

        internal override float BoundRadius { get { return SideLengths.Length() * 0.5f; } }
        internal override Vector3 HalfExtents { get { return SideLengths * 0.5f; } }
        public override float GetVolume() { return SideLengths.X * SideLengths.Y * SideLengths.Z; }

        internal override bool SegmentHit(Segment seg, Vector3 centre, Matrix orient, out float frac, out Vector3 normal)
        {
            frac = 0; normal = Vector3.Up;
            Vector3 h = SideLengths * 0.5f;
            Vector3 o = seg.Origin - centre;
            float tMin = 0, tMax = 1;
            Vector3 enterAxis = Vector3.Zero;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = i == 0 ? orient.Right : i == 1 ? orient.Up : orient.Backward;
                float half = i == 0 ? h.X : i == 1 ? h.Y : h.Z;
                float p = Vector3.Dot(o, axis), d = Vector3.Dot(seg.Delta, axis);
                if (System.Math.Abs(d) < 1e-9f)
                {
                    if (p < -half || p > half) return false;
                    continue;
                }
                float t1 = (-half - p) / d, t2 = (half - p) / d;
                Vector3 n1 = -axis;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; n1 = axis; }
                if (t1 > tMin) { tMin = t1; enterAxis = n1; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            // A segment starting inside the box has no entry face: no hit.
            if (enterAxis == Vector3.Zero) return false;
            frac = tMin;
            normal = enterAxis;
            return true;
        }
    }

    /// <summary>
    /// A capsule centred on Position: the points within Radius of the axis segment that runs
    /// Length long along Orientation.Up through Position.
    /// </summary>
    public class Capsule : Primitive
    {
        internal float Radius;
        internal float Length;

        public Capsule(Vector3 position, Matrix orientation, float radius, float length)
        {
            Position = position;
            Orientation = orientation;
            Radius = radius;
            Length = length;
        }

        internal override float BoundRadius { get { return Radius + Length * 0.5f; } }
        internal override Vector3 HalfExtents { get { return new Vector3(Radius, Radius + Length * 0.5f, Radius); } }
        public override float GetVolume() { return MathHelper.Pi * Radius * Radius * (Length + 4f / 3f * Radius); }

        internal override bool SegmentHit(Segment seg, Vector3 centre, Matrix orient, out float frac, out Vector3 normal)
        {
            Vector3 axis = orient.Up;
            Vector3 a = centre - axis * (Length * 0.5f);
            bool hit = false;
            frac = 2; normal = Vector3.Up;
            float t; Vector3 n;
            if (SphereHit(seg, a, Radius, out t, out n) && t < frac) { frac = t; normal = n; hit = true; }
            if (SphereHit(seg, a + axis * Length, Radius, out t, out n) && t < frac) { frac = t; normal = n; hit = true; }
            // The side: the segment against the infinite cylinder, kept where it lies between the ends.
            Vector3 m = seg.Origin - a;
            Vector3 dPerp = seg.Delta - Vector3.Dot(seg.Delta, axis) * axis;
            Vector3 mPerp = m - Vector3.Dot(m, axis) * axis;
            float qa = dPerp.LengthSquared(), qb = Vector3.Dot(mPerp, dPerp), qc = mPerp.LengthSquared() - Radius * Radius;
            float disc = qb * qb - qa * qc;
            if (qa > 1e-12f && qc > 0 && qb < 0 && disc >= 0)
            {
                t = (-qb - (float)System.Math.Sqrt(disc)) / qa;
                float along = Vector3.Dot(m + t * seg.Delta, axis);
                if (t >= 0 && t <= 1 && t < frac && along >= 0 && along <= Length)
                {
                    frac = t;
                    Vector3 p = seg.GetPoint(t) - a;
                    normal = Vector3.Normalize(p - Vector3.Dot(p, axis) * axis);
                    hit = true;
                }
            }
            return hit;
        }
    }

    /// <summary>
    /// Ground given as a grid of heights in world space: Heights[i, j] is the height at world
    /// X = X0 + i * Dx, Z = Z0 + j * Dz, with bilinear blending between samples. The array is read
    /// live, so changes to it (craters) are felt at once. Beyond the grid the edge heights go on.
    /// The owner body's pose is not applied.
    /// </summary>
    public class Heightmap : Primitive
    {
        internal float[,] Heights;
        internal float X0, Z0, Dx, Dz;

        public Heightmap(float[,] heights, float x0, float z0, float dx, float dz)
        {
            Heights = heights;
            X0 = x0; Z0 = z0; Dx = dx; Dz = dz;
        }

        internal override float BoundRadius { get { return float.MaxValue; } }
        internal override Vector3 HalfExtents { get { return new Vector3(float.MaxValue); } }
        public override float GetVolume() { return 0; }

        /// <summary>Height and upward unit normal of the ground under world (x, z).</summary>
        internal float GetHeight(float x, float z, out Vector3 normal)
        {
            int w = Heights.GetLength(0), l = Heights.GetLength(1);
            float fx = MathHelper.Clamp((x - X0) / Dx, 0, w - 1.001f);
            float fz = MathHelper.Clamp((z - Z0) / Dz, 0, l - 1.001f);
            int i = (int)fx, j = (int)fz;
            float u = fx - i, v = fz - j;
            float h00 = Heights[i, j], h10 = Heights[i + 1, j], h01 = Heights[i, j + 1], h11 = Heights[i + 1, j + 1];
            float dhdx = (MathHelper.Lerp(h10, h11, v) - MathHelper.Lerp(h00, h01, v)) / Dx;
            float dhdz = (MathHelper.Lerp(h01, h11, u) - MathHelper.Lerp(h00, h10, u)) / Dz;
            normal = Vector3.Normalize(new Vector3(-dhdx, 1, -dhdz));
            return MathHelper.Lerp(MathHelper.Lerp(h00, h10, u), MathHelper.Lerp(h01, h11, u), v);
        }

        /// <summary>Narrows [t0, t1] to where origin + t * delta lies within [lo, hi]; false if nothing is left.</summary>
        private static bool Clip(float origin, float delta, float lo, float hi, ref float t0, ref float t1)
        {
            if (System.Math.Abs(delta) < 1e-9f) return origin >= lo && origin <= hi;
            float a = (lo - origin) / delta, b = (hi - origin) / delta;
            if (a > b) { float s = a; a = b; b = s; }
            t0 = System.Math.Max(t0, a);
            t1 = System.Math.Min(t1, b);
            return t0 <= t1;
        }

        internal override bool SegmentHit(Segment seg, Vector3 centre, Matrix orient, out float frac, out Vector3 normal)
        {
            frac = 0; normal = Vector3.Up;
            float minH = float.MaxValue, maxH = float.MinValue;
            foreach (float h in Heights) { if (h < minH) minH = h; if (h > maxH) maxH = h; }
            // Clip the segment to the grid's rectangle and to the slab of heights the ground can have.
            float t0 = 0, t1 = 1;
            if (!Clip(seg.Origin.X, seg.Delta.X, X0, X0 + Dx * (Heights.GetLength(0) - 1), ref t0, ref t1)
                || !Clip(seg.Origin.Z, seg.Delta.Z, Z0, Z0 + Dz * (Heights.GetLength(1) - 1), ref t0, ref t1)) return false;
            if (!Clip(seg.Origin.Y, seg.Delta.Y, minH, maxH, ref t0, ref t1))
            {
                if (seg.Origin.Y > maxH) return false;
                t1 = t0;
            }
            Vector3 n;
            Vector3 p = seg.GetPoint(t0);
            // A segment starting below the ground does not hit it.
            if (p.Y - GetHeight(p.X, p.Z, out n) < 0) return false;
            float horizontal = new Vector2(seg.Delta.X, seg.Delta.Z).Length() * (t1 - t0);
            float step = System.Math.Min(Dx, Dz) * 0.25f;
            int steps = (int)System.Math.Ceiling(horizontal / step) + 1;
            float tPrev = t0;
            for (int k = 1; k <= steps; k++)
            {
                float t = t0 + (t1 - t0) * k / steps;
                p = seg.GetPoint(t);
                float d = p.Y - GetHeight(p.X, p.Z, out n);
                if (d <= 0)
                {
                    // Bisect between the last point above and this one below.
                    float lo = tPrev, hi = t;
                    for (int it = 0; it < 12; it++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        Vector3 q = seg.GetPoint(mid);
                        if (q.Y - GetHeight(q.X, q.Z, out n) > 0) lo = mid; else hi = mid;
                    }
                    frac = hi;
                    p = seg.GetPoint(hi);
                    GetHeight(p.X, p.Z, out normal);
                    return true;
                }
                tPrev = t;
            }
            return false;
        }
    }
}
