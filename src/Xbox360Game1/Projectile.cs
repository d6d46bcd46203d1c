/*
 * Simulates one projectile and the particle bursts around it. The constructor records every
 * particle system it is given. It emits a muzzle burst and starts a trail emitter at the launch
 * position. Update moves the projectile by a fixed step each call and drags the trail along. Kill,
 * Kill with a position, or KillTerrain zero the velocity, drop the emitter and emit impact
 * particles. After that, or once velocity is zero, each Update adds a small burst and returns
 * false.
 */
using System;

using Microsoft.Xna.Framework;

namespace Xbox360Game1
{
    /// <summary>
    /// A simple projectile type. This is how our projectiles work:
    /// constant gravity, and a short, twisty trail behind it.
    /// </summary>
    public class Projectile
    {
        const float trailParticlesPerSecond = 100;

        /// <summary>
        /// One generator shared by all projectiles, used for the random particle velocities.
        /// </summary>
        static Random random = new Random();

        const int numExplosionParticles = 30;
        const int numExplosionSmokeParticles = 20;

        const float projectileLifespan = 0.5f;

        const float sidewaysVelocityRange = 60;
        const float verticalVelocityRange = 40;

        const float gravity = 0.015f;

        ParticleSystem explosionParticles;
        ParticleSystem explosionSmokeParticles;
        ParticleSystem powderG;
        ParticleSystem mudG;

        ParticleEmitter trailEmitter;

        ParticleSystem Opensmoke;
        ParticleSystem Openfire;

        ParticleSystem explosion2;

        Vector3 position;
        Vector3 velocity;

        /// <summary>
        /// Direction given to impact particles. It stays zero until one of the Kill methods sets
        /// it.
        /// </summary>
        Vector3 trajectory;

        public Projectile(ParticleSystem explosionParticles,
                          ParticleSystem explosionSmokeParticles,
                          ParticleSystem projectileTrailParticles, ParticleSystem powder,
                          ParticleSystem openfire, ParticleSystem opensmoke, ParticleSystem muddy, ParticleSystem explosion,
                          Vector3 loc, Vector3 vel, Vector3 offset)
        {
            this.explosionParticles = explosionParticles;
            this.explosionSmokeParticles = explosionSmokeParticles;
            this.mudG = muddy;
            this.powderG = powder;
            Openfire = openfire;
            Opensmoke = opensmoke;

            this.explosion2 = explosion;

            position = loc;
            velocity = vel;

            // start the emitter at the projectile's position
            trailEmitter = new ParticleEmitter(projectileTrailParticles,
                                               trailParticlesPerSecond, position);
            int i;
            for (i = 0; i < numExplosionParticles; i++)
              openfire.AddParticle(position+velocity*0, ((float)random.NextDouble()*3+1)*velocity+offset);

            for (i = 0; i < numExplosionSmokeParticles; i++)
              opensmoke.AddParticle(position+velocity*0, ((float)random.NextDouble() *2+1)*velocity+offset);

            // Runs for i = 1 to 4, placing smoke puffs at 0.05, 0.1, 0.15 and 0.2 of the velocity
            // ahead of the launch point.
            for (i = 1; i < 5; i++)
               explosionSmokeParticles.AddParticle(position+velocity*i*0.05f, (float)random.NextDouble()* velocity+0.5f*offset);
        }
        /// <summary>
        /// Zeroing velocity and clearing trailEmitter makes the next Update take its burst branch
        /// and return false. This overload adds 30 explosion particles and two batches of 20 smoke
        /// particles at the current position.
        /// </summary>
        public void Kill(Vector3 traj)
        {
          trajectory = traj;
          velocity = Vector3.Zero;
          trailEmitter = null;
          int i;
          for (i = 0; i < numExplosionParticles; i++)
            explosionParticles.AddParticle(position, trajectory);

          for (i = 0; i < numExplosionSmokeParticles; i++)
            explosionSmokeParticles.AddParticle(position, trajectory);


          for (i = 0; i < numExplosionSmokeParticles; i++)
            explosionSmokeParticles.AddParticle(position, trajectory);
        }
        /// <summary>
        /// Same as Kill, but it first moves the projectile to pos and sends the third batch of 20
        /// to the explosion2 system instead of the smoke.
        /// </summary>
        public void Kill(Vector3 traj, Vector3 pos)
        {
          trajectory = traj;
          position = pos;
          velocity = Vector3.Zero;
          trailEmitter = null;
          int i;
          for (i = 0; i < numExplosionParticles; i++)
            explosionParticles.AddParticle(position, trajectory);

          for (i = 0; i < numExplosionSmokeParticles; i++)
            explosionSmokeParticles.AddParticle(position, trajectory);


          for (i = 0; i < numExplosionSmokeParticles; i++)
            explosion2.AddParticle(position, trajectory);
        }
         /// <summary>
         /// Ground impact. Sixty rounds each add a fire and a smoke particle, jittered by X and Z
         /// in [-0.5, 0.5) and Y in [0, 0.25). Forty powder particles use half the trajectory plus
         /// a jitter twice as wide. Then 960 mud particles are thrown along the trajectory plus 2
         /// units up.
         /// </summary>
         public void KillTerrain(Vector3 traj, Vector3 pos)
        {
          trajectory = traj;
          position = pos;
          velocity = Vector3.Zero;
          trailEmitter = null;
          int i;
          for (i = 0; i < sidewaysVelocityRange; i++)
          {
              // velocity is reused as scratch space for the jitter. Because trailEmitter is
              // already null, Update still takes its burst branch.
              velocity.X = 1 * (float)random.NextDouble() - 0.5f;
              velocity.Y = ((float)random.NextDouble()) * 0.25f;
              velocity.Z = 1*(float)random.NextDouble() - 0.5f;
              Openfire.AddParticle(position, trajectory + velocity);

              Opensmoke.AddParticle(position, trajectory + velocity);
          }

          for (i = 0; i < 40; i++)
          {
              velocity.X = 2 * (float)random.NextDouble() - 1;
              velocity.Y = ((float)random.NextDouble()) * 0.5f;
              velocity.Z = 2*(float)random.NextDouble() - 1;
              powderG.AddParticle(position, trajectory * 0.5f+ velocity);
          }
          for (i = 0; i < 960; i++)
              mudG.AddParticle(position, trajectory * 1 + 2 * Vector3.Up);
        }
         
         
        /// <summary>
        /// Moves the projectile while it is in flight;
        /// once it has stopped, bursts and returns false.
        /// </summary>
        public bool Update(GameTime gameTime)
        {
            // Movement below is a fixed step per call: each call adds 0.0025 downward to velocity,
            // then adds velocity to position. elapsedTime does not scale it.
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // move the projectile
            if (velocity != Vector3.Zero && trailEmitter != null)
            {
                // pull the projectile and the emitter down by gravity
                velocity += Vector3.Down * 0.0025f;
                position += velocity;
              
                // update the emitter
                trailEmitter.Update(gameTime, position);
                return true;
             }
            else
            {
                int i;
                trailEmitter = null;
                // fire for effect
                for (i = 0; i < numExplosionParticles-15; i++)
                    explosionParticles.AddParticle(position, trajectory);

                for (i = 0; i < numExplosionSmokeParticles-10; i++)
                    explosionSmokeParticles.AddParticle(position, trajectory);
                
                return false;
                 
            }
            
        }
    }
}
