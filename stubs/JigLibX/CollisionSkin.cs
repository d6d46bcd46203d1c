// Stand-in for the JigLibX physics library: JigLibX.Collision.CollisionSkin and the skin callback
// and predicate types. Own code, written from the calls the game and its engine layer make.
// alive, missile and ID are the game's own fields on the skin.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    /// <summary>
    /// Runs when owner's skin touches collidee's skin. Returning false cancels the physical
    /// response for that pair.
    /// </summary>
    public delegate bool CollisionCallbackFn(CollisionSkin owner, CollisionSkin collidee);

    /// <summary>Decides which skins a segment query looks at.</summary>
    public abstract class CollisionSkinPredicate1
    {
        public abstract bool ConsiderSkin(CollisionSkin skin);
    }

    /// <summary>
    /// Looks at every skin that has an owner body, immovable ones included: the ground (ID 2) and
    /// fixed buildings must be hittable by the game's gun rays and target picks.
    /// </summary>
    public class ImmovableSkinPredicate : CollisionSkinPredicate1
    {
        public override bool ConsiderSkin(CollisionSkin skin)
        {
            return skin.Owner != null;
        }
    }

    /// <summary>The shapes of one body. Primitive positions are in the owner's frame.</summary>
    public class CollisionSkin
    {
        public bool alive = true;
        public int missile;
        public int ID;

        public event CollisionCallbackFn callbackFn;

        private readonly List<Primitive> primitives = new List<Primitive>();

        public CollisionSkin(Body owner)
        {
            Owner = owner;
        }

        public Body Owner { get; private set; }

        /// <summary>Adds a shape; its index is the order of adding, as GetPrimitiveLocal reads it.</summary>
        public void AddPrimitive(Primitive prim)
        {
            primitives.Add(prim);
            if (Owner != null) Owner.InertiaChanged();
        }

        /// <summary>The i-th shape itself, in the owner's frame: changing it moves the shape.</summary>
        public Primitive GetPrimitiveLocal(int i)
        {
            return primitives[i];
        }

        public void RemoveAllPrimitives()
        {
            primitives.Clear();
        }

        internal List<Primitive> Primitives { get { return primitives; } }

        /// <summary>Runs every handler; false if any handler answers false.</summary>
        internal bool RunCallbacks(CollisionSkin collidee)
        {
            CollisionCallbackFn fn = callbackFn;
            if (fn == null) return true;
            bool result = true;
            foreach (CollisionCallbackFn f in fn.GetInvocationList())
                if (!f(this, collidee)) result = false;
            return result;
        }

        /// <summary>World centre and orientation of a shape of this skin.</summary>
        internal void WorldPose(Primitive prim, out Vector3 centre, out Matrix orient)
        {
            if (Owner == null || prim is Heightmap)
            {
                centre = prim.Position;
                orient = prim.Orientation;
                return;
            }
            Matrix r = Owner.Orientation;
            centre = Owner.Position + Vector3.TransformNormal(prim.Position, r);
            orient = prim.Orientation * r;
        }
    }
}
