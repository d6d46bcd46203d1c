/*
 * Sets up a fire-textured explosion burst for the ParticleSystem base through the
 * InitializeSettings override, and each particle draws its values at random between each min/max
 * pair.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
    class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem(Microsoft.Xna.Framework.Game game, ContentManager content) : base(game, content) { }

        /// <summary>
        /// Sets the particle system settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\fire";

            settings.MaxParticles = 1000;

            // Particles live 1.5 s, with some living shorter because DurationRandomness is 0.5,
            // and move at most 0.25 on each axis.
            settings.Duration = TimeSpan.FromSeconds(1.5);
            settings.DurationRandomness = 0.5f;

            settings.MinHorizontalVelocity = -0.25f;
            settings.MaxHorizontalVelocity = 0.25f;
            settings.MinVerticalVelocity = -0.25f;
            settings.MaxVerticalVelocity = 0.25f;

            settings.EndVelocity = 1;

            // Black adds nothing, so the colors are 90% dark gray and 10% red, e.g. MaxColor is
            // about (0.1, 0, 0); additive blending makes such dark tints faint.
            settings.MinColor = new Color(Color.DarkGray.ToVector3() * 0.9f + Color.Black.ToVector3() * 0.1f);
            settings.MaxColor = new Color(Color.Red.ToVector3() * 0.1f + Color.Black.ToVector3() * 0.9f);

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 0.01f;
            settings.MaxStartSize = 0.025f;
            // Size grows from 0.01–0.025 to 5–10, a growth of 200 to 1000 times.
            settings.MinEndSize = 5;
            settings.MaxEndSize = 10;

            settings.BlendState = BlendState.Additive;
        }
    }
}
