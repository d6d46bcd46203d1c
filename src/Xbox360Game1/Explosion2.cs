/*
 * Sets up an explosion-style burst for the ParticleSystem base through the InitializeSettings
 * override, and each particle picks its values at random between each min/max pair.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
    class Explosion2 : ParticleSystem
    {
        public Explosion2(Microsoft.Xna.Framework.Game game, ContentManager content) : base(game, content) { }

        /// <summary>
        /// Sets the particle system settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\Flame02";

            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 0.5f;

            settings.MinHorizontalVelocity = -0.25f;
            settings.MaxHorizontalVelocity = 0.25f;
            settings.MinVerticalVelocity = -0.25f;
            settings.MaxVerticalVelocity = 0.25f;

            settings.EndVelocity = 1;

            // Black is the zero vector, so these mixes reduce to 90% dark gray and 10% red, e.g.
            // MaxColor is about (0.1, 0, 0); with additive blending such dark tints add only faint
            // light.
            settings.MinColor = new Color(Color.DarkGray.ToVector3() * 0.9f + Color.Black.ToVector3() * 0.1f);
            settings.MaxColor = new Color(Color.Red.ToVector3() * 0.1f + Color.Black.ToVector3() * 0.9f);

            settings.MinRotateSpeed = -1f;
            settings.MaxRotateSpeed = 1f;

            settings.MinStartSize = 0.01f;
            settings.MaxStartSize = 0.025f;
            // Particles grow from 0.01–0.025 to 2.5–5, that is 100 to 500 times their start size,
            // over a 1 s life that some particles cut short because DurationRandomness is 0.5.
            settings.MinEndSize = 2.5f;
            settings.MaxEndSize = 5;

            settings.BlendState = BlendState.Additive;
        }

    }
}
