/*
 * Sets up a fast red-to-yellow spark spray for the ParticleSystem base through InitializeSettings,
 * and each particle's values are chosen between each min/max pair.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
    class powder : ParticleSystem
    {
        public powder(Microsoft.Xna.Framework.Game game, ContentManager content) : base(game, content) { }

        /// <summary>
        /// Sets the particle system settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\GlowSpark01";

            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(0.35);
            settings.DurationRandomness = 0.2f;

            settings.MinHorizontalVelocity = -3;
            settings.MaxHorizontalVelocity = 3;
            settings.MinVerticalVelocity = -3;
            settings.MaxVerticalVelocity = 3;

            // A downward gravity of 1.5 pulls on the sparks while they fly out at up to 3 on each
            // axis.
            settings.Gravity = new Vector3(0, -1.5f, 0);

            // EndVelocity 4 is above the 2 that the settings describe as speeding up, so sparks
            // gain speed over their 0.35 s life.
            settings.EndVelocity = 4;

            settings.MinColor = Color.Red;
            settings.MaxColor = Color.Yellow;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            // Equal min and max values make every spark start at size 0.1 and end at 0.35.
            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.1f;
            settings.MinEndSize = 0.35f;
            settings.MaxEndSize = 0.35f;

            settings.BlendState = BlendState.Additive;
        }

    }
}
