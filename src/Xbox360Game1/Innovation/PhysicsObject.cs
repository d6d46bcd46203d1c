using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace Innovation
{
    /// <summary>
    /// A body with its collision skin, entered into the current physics system at the pose given
    /// (rotation: Euler angles, see MathUtil.Vector3ToMatrix).
    /// </summary>
    public abstract class PhysicsObject : Component
    {
        public Body Body { get; set; }
        public CollisionSkin CollisionSkin { get; set; }

        /// <summary>
        /// The value set is a density: the body's mass is it times the volume of the shapes (a
        /// tank set to 500 weighs about 7 t, the weight the game's drive, suspension, lift and
        /// shell impulse forces are sized for). Setting it also sets the inertia from the shapes.
        /// </summary>
        public float Mass
        {
            get { return Body.Mass; }
            set
            {
                float volume = 0;
                foreach (Primitive shape in shapes)
                    volume += shape.GetVolume();
                Body.Mass = value * volume;
            }
        }

        public Vector3 Velocity
        {
            get { return Body.Velocity; }
            set { Body.Velocity = value; }
        }

        Primitive[] shapes;

        protected void InitializeBody(Vector3 position, Vector3 rotation, params Primitive[] shapes)
        {
            this.shapes = shapes;
            Body = new Body();
            CollisionSkin = new CollisionSkin(Body);
            Body.CollisionSkin = CollisionSkin;
            foreach (Primitive shape in shapes)
                CollisionSkin.AddPrimitive(shape);
            Body.MoveTo(position, MathUtil.Vector3ToMatrix(rotation));
            Body.EnableBody();
        }
    }

    public class BoxObject : PhysicsObject
    {
        public BoxObject(Vector3 sideLengths, Vector3 position, Vector3 rotation)
        {
            InitializeBody(position, rotation, new Box(Vector3.Zero, Matrix.Identity, sideLengths));
        }
    }

    public class SphereObject : PhysicsObject
    {
        public SphereObject(float radius, Vector3 position, Vector3 rotation)
        {
            InitializeBody(position, rotation, new Sphere(Vector3.Zero, radius));
        }
    }

    /// <summary>
    /// A capsule lying along the body's Z axis; the game turns drums upright by turning the body.
    /// </summary>
    public class CapsuleObject : PhysicsObject
    {
        public CapsuleObject(float length, float radius, Vector3 position, Vector3 rotation)
        {
            InitializeBody(position, rotation, new Capsule(Vector3.Zero, Matrix.CreateRotationX(MathHelper.PiOver2), radius, length));
        }
    }

    /// <summary>
    /// A box turned 45 degrees about the vertical, so its footprint is a diamond.
    /// </summary>
    public class DiamondObject : PhysicsObject
    {
        public DiamondObject(Vector3 sideLengths, Vector3 position, Vector3 rotation)
        {
            InitializeBody(position, rotation, new Box(Vector3.Zero, Matrix.CreateRotationY(MathHelper.PiOver4), sideLengths));
        }
    }

    /// <summary>
    /// A tank: primitive 0 is the hull box, 1 to 8 are the road-wheel spheres under it, four a
    /// side from back (-Z) to front (+Z). Odd ones are on the left (+X), even ones on the right;
    /// ObjectController moves them as the suspension.
    /// </summary>
    public class TankObject : PhysicsObject
    {
        public TankObject(Vector3 sideLengths, Vector3 position, Vector3 rotation)
        {
            float r = sideLengths.Y * 0.5f;
            Primitive[] shapes = new Primitive[9];
            shapes[0] = new Box(Vector3.Zero, Matrix.Identity, sideLengths);
            for (int m = 0; m < 4; m++)
            {
                float z = -(sideLengths.Z * 0.5f - r) + m * (sideLengths.Z - 2 * r) / 3f;
                shapes[m * 2 + 1] = new Sphere(new Vector3(sideLengths.X * 0.5f - r, -r, z), r);
                shapes[m * 2 + 2] = new Sphere(new Vector3(-(sideLengths.X * 0.5f - r), -r, z), r);
            }
            InitializeBody(position, rotation, shapes);
        }
    }

    /// <summary>
    /// The ground: an immovable body whose skin (ID 2) samples the height array in place, one
    /// unit per cell with heights[x, z] at world (x, z), as HeightMapInfo reads it.
    /// </summary>
    public class HeightmapObject : PhysicsObject
    {
        public float[,] field;

        public HeightmapObject(float[,] heights)
        {
            field = heights;
            InitializeBody(Vector3.Zero, Vector3.Zero, new Heightmap(heights, 0, 0, 1, 1));
            Body.Immovable = true;
            CollisionSkin.ID = 2;
        }
    }
}
