/*
 * Unit tests for the physics pieces of the game, each run against a fresh Physics created before
 * any body is built. The structure tests build destructible boxes and feed them damage or shell
 * contacts directly. Other tests step the physics system itself: a controller that applies a
 * position and velocity once, helicopter steering with no direction to steer by, and a ray cast
 * down onto a height-map terrain. Each test checks the state and the events these leave behind.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Innovation;
using JigLibX.Collision;
using JigLibX.Geometry;
using Xbox360Game1;
using Xunit;

namespace Xbox360Game1.Tests
{
    // The physics world and the engine registry are static: tests that touch them share this collection.
    [Collection("Game statics")]
    public class InnovationTests
    {
        /// <summary>
        /// Builds a destructible box at (5, 5, 5) whose skin ID is 1500 plus index. The destroy
        /// test expects index to come back through notifyComplete: ID 1507 is reported as 7.
        /// </summary>
        static PhysicsActor Structure(int index, int maxDamage)
        {
            PhysicsActor actor = new PhysicsActor(null, new BoxObject(Vector3.One, new Vector3(5, 5, 5), Vector3.Zero));
            actor.PhysicsObject.CollisionSkin.ID = 1000 + 500 + index;
            actor.maxDamage = maxDamage;
            return actor;
        }

        [Fact]
        public void ReachingMaxDamageDestroysOnceAndReportsIndexAndSkin()
        {
            // Constructed before any body so the static physics world exists for the bodies to
            // join. The reference is not kept.
            new Physics();
            PhysicsActor actor = Structure(7, 2);
            List<int> completed = new List<int>();
            List<CollisionSkin> blasts = new List<CollisionSkin>();
            actor.notifyComplete += id => completed.Add(id);
            actor.Changed += skin => blasts.Add(skin);

            // 1.5 of 2 leaves the actor alive. The next 1 brings it to 2.5, past the maximum. The
            // third hit checks that both events fire once only.
            actor.addDamage(1.5f);
            Assert.True(actor.alive);
            Assert.Empty(completed);

            actor.addDamage(1f);
            actor.addDamage(1f);
            Assert.False(actor.alive);
            Assert.Equal(new[] { 7 }, completed);
            Assert.Equal(new[] { actor.PhysicsObject.CollisionSkin }, blasts);
            // Damage is expected to stop at maxDamage: 1.5 + 1 + 1 would be 3.5, yet 2 is
            // expected.
            Assert.Equal(2, actor.damage);
        }

        [Fact]
        public void LiveShellDamagesStructureAndIsSpent()
        {
            new Physics();
            PhysicsActor actor = Structure(4, 4);
            // The shell sits 2 above the box's centre.
            SphereObject shell = new SphereObject(.2f, new Vector3(5, 7, 5), Vector3.Zero);
            shell.CollisionSkin.ID = 203;

            // The first contact should report true and count one damage. Repeating it checks that
            // a spent shell adds nothing more, so damage stays 1 and the shell ends dead and
            // immovable.
            Assert.True(actor.handleCollisionDetection(actor.PhysicsObject.CollisionSkin, shell.CollisionSkin));
            actor.handleCollisionDetection(actor.PhysicsObject.CollisionSkin, shell.CollisionSkin);

            Assert.Equal(1, actor.damage);
            Assert.False(shell.CollisionSkin.alive);
            Assert.True(shell.Body.Immovable);
        }

        [Fact]
        public void MissileSetsItselfOffOnFirstContactOnly()
        {
            new Physics();
            PhysicsActor missile = new PhysicsActor(null, new SphereObject(.2f, Vector3.Zero, Vector3.Zero));
            int blasts = 0;
            missile.Changed += skin => { Assert.Same(missile.PhysicsObject.CollisionSkin, skin); blasts++; };
            // An all-zero 4x4 height map gives a flat ground skin to hit.
            CollisionSkin ground = new Terrain(new float[4, 4], null).heightMapObject.CollisionSkin;

            // Two ground contacts should raise Changed once, carrying the missile's own skin.
            missile.killDetection(missile.PhysicsObject.CollisionSkin, ground);
            missile.killDetection(missile.PhysicsObject.CollisionSkin, ground);

            Assert.Equal(1, blasts);
        }

        [Fact]
        public void Controller2MovesTheBodyOnceOnTheNextStep()
        {
            Physics physics = new Physics();
            // Parked high and made inactive, so only the controller's instant values can move it.
            SphereObject missile = new SphereObject(.2f, new Vector3(0, 1000, 0), Vector3.Zero);
            missile.Body.SetInactive();
            Controller2 controller = new Controller2();
            physics.PhysicsSystem.AddController(controller);
            controller.Initialize(missile.Body);

            controller.instantPosition = new Vector3(10, 50, 10);
            controller.instantVelocity = new Vector3(0, 0, 85);
            // One 0.01 s step sets X to 10. Z lands between 10.5 and 11 because 85 units/s over
            // 0.01 s adds about 0.85 to the set 10. Both instant values then read zero, so they
            // apply only once.
            physics.PhysicsSystem.Integrate(.01f);

            Assert.Equal(10f, missile.Body.Position.X, 2);
            Assert.InRange(missile.Body.Position.Z, 10.5f, 11f);
            Assert.Equal(Vector3.Zero, controller.instantPosition);
            Assert.Equal(Vector3.Zero, controller.instantVelocity);
        }

        // A helicopter right at its waypoint (or both still at zero) has no direction to steer by.
        [Fact]
        public void HeloControllerAtItsDestinationSteersWithoutNaN()
        {
            new Physics();
            HeloController controller = new HeloController();
            controller.Initialize(new SphereObject(1, new Vector3(10, 20, 10), Vector3.Zero).Body);
            // Position equals destination, so the heading between them has zero length. Both
            // steering methods must leave zero torque and force rather than NaN.
            controller.Position = controller.destinationPosition = new Vector3(10, 20, 10);

            controller.destination(15);
            Assert.Equal(Vector3.Zero, controller.torque0);

            controller.destination2(15);
            Assert.Equal(Vector3.Zero, controller.torque0);
            Assert.Equal(Vector3.Zero, controller.force0);
        }

        [Fact]
        public void TerrainIsTheGroundAtTheHeightMapHeights()
        {
            Physics physics = new Physics();
            // The height at (x, z) is x + 2z. A ray dropped at x = 3.5, z = 2 should meet 3.5 + 4
            // = 7.5, between grid points.
            float[,] heights = new float[8, 8];
            for (int x = 0; x < 8; x++)
                for (int z = 0; z < 8; z++)
                    heights[x, z] = x + 2 * z;
            new Terrain(heights, null);

            float frac; CollisionSkin skin; Vector3 pos, normal;
            // The predicate limits the cast to immovable skins, so only static ground can be hit.
            bool hit = physics.PhysicsSystem.CollisionSystem.SegmentIntersect(out frac, out skin, out pos, out normal,
                new Segment(new Vector3(3.5f, 100, 2), new Vector3(0, -200, 0)), new ImmovableSkinPredicate());

            Assert.True(hit);
            // The terrain's skin is expected to carry ID 2.
            Assert.Equal(2, skin.ID);
            Assert.Equal(3.5f + 4f, pos.Y, 1);
        }
    }
}
