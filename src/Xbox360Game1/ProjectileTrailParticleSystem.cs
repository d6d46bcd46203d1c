using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Innovation;

namespace Xbox360Game1
{
    class ProjectileTrailParticleSystem : ParticleSystem
    {

        public ProjectileTrailParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }


        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\smoke";
            // Caps live particles; with a 2.5 second life this allows roughly 4000 new particles
            // per second before the cap is reached.
            settings.MaxParticles = 10000;
            settings.Duration = TimeSpan.FromSeconds(2.5); // particle system

            // Creating the particle systems Randomness
            settings.DurationRandomness = 2;
            // A small share of the shell's velocity carries into the smoke, so the trail lags
            // behind the shell instead of following it.
            settings.EmitterVelocitySensitivity = 0.15f;
            settings.MinHorizontalVelocity = -0.1f;
            settings.MaxHorizontalVelocity = 0.1f;

            settings.MinVerticalVelocity = -0.1f;
            settings.MaxVerticalVelocity = 0.1f;

            // Set colors for the particles, so they will gradualy change from MinColor to MaxColor
            settings.MinColor = new Color(Color.White.ToVector3() * 0.9f + Color.Black.ToVector3() * 0.1f);
            settings.MaxColor = new Color(Color.Gray.ToVector3() * 0.5f + Color.Black.ToVector3() * 0.5f);

            // add Rotate spead so they spin as they fade or over there lifetime
            settings.MinRotateSpeed = 0;
            // Both limits are 0, so particles never spin.
            settings.MaxRotateSpeed = 0;

            // Figure out Size start a size and have them grow and finlay fade out
            settings.MinStartSize = 10;
            settings.MaxStartSize = 15;

            settings.MinEndSize = 20;
            settings.MaxEndSize = 25;

            // Additive blending brightens whatever is behind the smoke, so darker colours show as
            // fainter smoke.
            settings.BlendState = BlendState.Additive;
        }
    }
}
