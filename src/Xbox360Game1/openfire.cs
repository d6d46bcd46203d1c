/*
 * Sets up a brief gray puff for the ParticleSystem base through InitializeSettings, and each
 * particle's values are picked between each min/max pair.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
    class Openfire : ParticleSystem
    {
        public Openfire(Microsoft.Xna.Framework.Game game, ContentManager content) : base(game, content) { }

        /// <summary>
        /// Sets the particle system settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\explosion";

            settings.MaxParticles = 500;

            // Every particle lives exactly 0.2 s because DurationRandomness is 0.
            settings.Duration = TimeSpan.FromSeconds(0.2f);
            settings.DurationRandomness = 0;

            // The horizontal range has no negative part, unlike the vertical range of ±0.5.
            settings.MinHorizontalVelocity = 0.2f;
            settings.MaxHorizontalVelocity = 0.5f;
            settings.MinVerticalVelocity = -0.5f;
            settings.MaxVerticalVelocity = 0.5f;

            // EndVelocity 0.8 lies between the slowing 0 and the steady 1, so particles lose some
            // speed as they age while growing from 0.025–0.05 to 2–4.
            settings.EndVelocity = 0.8f;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 0.025f;
            settings.MaxStartSize = 0.05f;
            settings.MinEndSize = 2f;
            settings.MaxEndSize = 4f;

            settings.BlendState = BlendState.Additive;
        }

    }
}
