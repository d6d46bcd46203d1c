/*
 * Drives one projectile's effects over ten shared particle systems. Projectile hands those systems
 * in. FireGun or FireGunHelo then sets the start position and velocity and sprays muzzle fire and
 * smoke. The Kill overloads and KillTerrain spray an impact burst and stop the trail. Update runs
 * each frame: it kills the bullet once its body leaves the heightmap and, while trail is set,
 * scatters trail particles.
 */
using System;
using JigLibX.Collision;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Innovation;

namespace Xbox360Game1
{
    public class Bullet : GameObject
    {
        const float trailParticlesPerSecond = 500;
        const int numExplosionParticles = 30;
        const int numExplosionSmokeParticles = 20;
        const float projectileLifespan = 0.5f;
        const float sidewaysVelocityRange = 60;
        const float verticalVelocityRange = 40;
        const float gravity = 0.015f;

        /// <summary>
        /// Only Projectile fills these ten fields, so it must run before firing, killing, or an
        /// Update with trail set, since each of those adds particles to them.
        /// </summary>
        ParticleSystem trailp;
        ParticleSystem explosionParticles;
        ParticleSystem smokePlumeParticles;
        ParticleSystem explosionSmokeParticles;
        ParticleSystem projectileTrailParticles;
        ParticleSystem powderG;
        ParticleSystem mudG;
        ParticleSystem Opensmoke;
        ParticleSystem Openfire;
        ParticleSystem explosion2;

        Vector3 position;
        public Vector3 velocity;
        Vector3 trajectory;

        public Cue fire = null;
        public Cue fire2 = null;

        // Random number generator for the fire effect.
        static Random random = new Random();

        ParticleEmitter trailEmitter = null;
        /// <summary>
        /// Only FireGunHelo sets this; FireGun, collisions and every kill clear it, along with
        /// trailEmitter.
        /// </summary>
        public bool trail = false;

        /// <summary>
        /// The heightmap is kept so Update can test whether the bullet is still over terrain.
        /// </summary>
        public Bullet(Game game, ref HeightMapInfo h) : base(game)
        {
            heightMapInfo = h;
            camera = Innovation.Engine.Services.GetService<Innovation.Camera>();
        }

        public override void Update(GameTime gameTime)
        {
            // The alive check makes this run once, because afterwards the skin is off, the body
            // frozen and alive cleared.
            if (!heightMapInfo.IsOnHeightmap(theBullet.Position) && alive == true)
            {
                Kill(Vector3.Zero, Position);
                theBullet.PhysicsObject.CollisionSkin.alive = false;
                theBullet.PhysicsObject.Body.Immovable = true;
                alive = false;
            }

            if (trail == true)
            {
                // Each frame adds 25 still particles between Position and half a velocity ahead; a
                // velocity of (10,0,0) spreads them over x offsets 0 to 5.
                for (int A = 0; A < 25; A++)
                    trailp.AddParticle(Position + theBullet.PhysicsObject.Body.Velocity * .5f*(float)random.NextDouble(), Vector3.Zero);
            }

            base.Update(gameTime);
        }

        public bool missileCollisionDetection(CollisionSkin owner, CollisionSkin collidee)
        {
            // The trail always stops on contact. The bullet is marked dead, returning true, only
            // when the owner skin's body is immovable and that skin is alive.
            this.trail = false;
            trailEmitter = null;
            if (!owner.Owner.Immovable || !owner.alive) return false;
            else
            {
                alive = false;
                return true;
            }
        }

        public void Projectile(ParticleSystem explosionParticles, ParticleSystem trail, ParticleSystem explosionSmokeParticles,
            ParticleSystem smokePlumeParticles, ParticleSystem projectileTrailParticles, ParticleSystem powder, ParticleSystem openfire,
            ParticleSystem opensmoke, ParticleSystem muddy, ParticleSystem explosion)
        {
            trailp = trail;
            this.smokePlumeParticles = smokePlumeParticles;
            this.explosionParticles = explosionParticles;
            this.explosionSmokeParticles = explosionSmokeParticles;
            mudG = muddy;
            powderG = powder;
            Openfire = openfire;
            Opensmoke = opensmoke;
            explosion2 = explosion;
            this.projectileTrailParticles = projectileTrailParticles;
        }

        /// <summary>
        /// 150 / 20.0f is 7.5, so i runs 0 to 7, giving eight fire particles. 100 / 20 gives five
        /// smoke particles. Each speed is a random multiple of velocity (1 to 4 for fire, 1 to 3
        /// for smoke) plus offset.
        /// </summary>
        public void FireGun(Vector3 pos, Vector3 vel, Vector3 offset)
        {
            trailEmitter = null;
            trail = false;
            position = pos;
            velocity = vel;
            for (int i = 0; i < 150 / 20.0f; i++)
                Openfire.AddParticle(position + velocity * 0, ((float)random.NextDouble() * 3 + 1) * velocity + offset);
            for (int i = 0; i < 100 / 20; i++)
                Opensmoke.AddParticle(position + velocity * 0, ((float)random.NextDouble() * 2 + 1) * velocity + offset);
            // Four more puffs sit along the shot at 0.05, 0.1, 0.15 and 0.2 of velocity ahead.
            for (int i = 1; i < 5; i++)
                explosionSmokeParticles.AddParticle(position + velocity * i * .05f, (float)random.NextDouble() * velocity + offset);
        }

        /// <summary>
        /// Gives the same eight fire and five smoke particles as FireGun, but builds a fresh
        /// emitter at pos and turns trail on, so the next Update starts the trail.
        /// </summary>
        public void FireGunHelo(Vector3 pos, Vector3 vel, Vector3 offset)
        {
            trailEmitter = null;
            trailEmitter = new ParticleEmitter(projectileTrailParticles, trailParticlesPerSecond, pos);
            position = pos;
            velocity = vel;
            for (int i = 0; i < 150 / 20.0f; i++)
                Openfire.AddParticle(position + velocity * 0, ((float)random.NextDouble() * 3 + 1) * velocity + offset);
            for (int i = 0; i < 100 / 20; i++)
                Opensmoke.AddParticle(position + velocity * 0, ((float)random.NextDouble() * 2 + 1) * velocity + offset);
            trail = true;
        }

        /// <summary>
        /// Bursts at the stored position, not the body's Position: 30 explosion particles and,
        /// through the two equal loops, 40 explosion smoke particles.
        /// </summary>
        public void Kill(Vector3 traj)
        {
            trajectory = traj;
            velocity = Vector3.Zero;
            trailEmitter = null;
            trail = false;

            {
                for (int i = 0; i < numExplosionParticles; i++)
                    explosionParticles.AddParticle(position, trajectory);

                for (int i = 0; i < numExplosionSmokeParticles; i++)
                    explosionSmokeParticles.AddParticle(position, trajectory);

                for (int i = 0; i < numExplosionSmokeParticles; i++)
                    explosionSmokeParticles.AddParticle(position, trajectory);
            }
        }

        /// <summary>
        /// traj is halved first. 30 * 3 / 4.0f is 22.5, so 23 explosion particles follow, then 20 /
        /// 2 = 10 plume particles and 20 * 3 / 4 = 15 from explosion2.
        /// </summary>
        public void Kill(Vector3 traj, Vector3 pos)
        {
            trajectory = traj * .5f;
            position = pos;
            velocity = Vector3.Zero;
            trailEmitter = null;
            trail = false;
            
            {
                for (int i = 0; i < numExplosionParticles * 3 / 4.0f; i++)
                    explosionParticles.AddParticle(position, trajectory);

                for (int i = 0; i < numExplosionSmokeParticles / 2; i++)
                    smokePlumeParticles.AddParticle(position, trajectory);

                for (int i = 0; i < numExplosionSmokeParticles * 3 / 4; i++)
                    explosion2.AddParticle(position, trajectory);
            }
        }

        /// <summary>
        /// velocity is reused as scratch jitter, so after this call it holds the last random
        /// offset, not zero.
        /// </summary>
        public void KillTerrain(Vector3 traj, Vector3 pos)
        {
            trajectory = traj;
            position = pos;
            velocity = Vector3.Zero;
            trail = false;
            trailEmitter = null;
            
            {
                // 30 / 4.0f is 7.5, so eight rounds run, each adding one fire and one smoke
                // particle with jitter of -0.5 to 0.5 sideways and 0 to 0.25 up. The powder loop
                // below doubles that jitter on half of traj.
                for (int i = 0; i < numExplosionParticles / 4.0f; i++)
                {
                    velocity.X = 1 * (float)random.NextDouble() - .5f;
                    velocity.Y = (float)random.NextDouble() * .25f;
                    velocity.Z = 1 * (float)random.NextDouble() - .5f;
                    Openfire.AddParticle(position, trajectory + velocity);
                    Opensmoke.AddParticle(position, trajectory + velocity);
                }

                for (int i = 0; i < numExplosionSmokeParticles / 2; i++)
                {
                    velocity.X = 2 * (float)random.NextDouble() - 1;
                    velocity.Y = (float)random.NextDouble() * .5f;
                    velocity.Z = 2 * (float)random.NextDouble() - 1;
                    powderG.AddParticle(position, trajectory*.5f + velocity);
                }

                // All 480 mud particles share one velocity, traj plus two units up.
                for (int i = 0; i < 480; i++) 
                    mudG.AddParticle(position, trajectory*1 + (2*Vector3.Up));
            }
        }
    }
}
