/*
 * Configures a particle system for explosion smoke. Particles live about four seconds, with a
 * random spread, and drift outward and upward under a small positive gravity. They swell from 1–2
 * to 10–20 in size and are colored between white and mid-gray. Additive blending is used.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
    /// <summary>
    /// Custom particle system for creating an explosion.
    /// </summary>
    class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(Microsoft.Xna.Framework.Game game, ContentManager content)
            : base(game, content)
        { }


        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\Smoke01";

            settings.MaxParticles = 10000;

            settings.Duration = TimeSpan.FromSeconds(4);

            // A randomness of 3 lets lifetimes vary widely around the 4 s Duration.
            settings.DurationRandomness = 3;

            settings.MinHorizontalVelocity = -2;
            settings.MaxHorizontalVelocity = 2;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 2;

            // Positive Y gravity pulls the smoke upward over its life instead of letting it fall.
            settings.Gravity = new Vector3(0, 0.25f, 0);

            settings.EndVelocity = 1;

            // White times 1 plus black times 0 is plain white, because black is the zero vector.
            settings.MinColor =
                new Color(Color.White.ToVector3() * 1.0f + Color.Black.ToVector3() * 0f);

            // Half white plus half black (zero) gives (0.5, 0.5, 0.5), a mid-gray.
            settings.MaxColor =
                new Color(Color.White.ToVector3() * 0.5f + Color.Black.ToVector3() * 0.5f);

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 1;
            settings.MaxStartSize = 2;

            settings.MinEndSize = 10;
            settings.MaxEndSize = 20;
            
            // Use additive blending.
            settings.BlendState = BlendState.Additive;
        }
    }
}
