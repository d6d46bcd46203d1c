/*
 * Configures a particle system for gray smoke trails. The InitializeSettings override sets 2.5 s
 * lifetimes with a random spread and only a small spread in start speed. Particles pick up part of
 * the emitter's movement and grow from 2–3 to 15–25. They use alpha blending rather than additive
 * blending, so the smoke can darken what lies behind it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
    /// <summary>
    /// Custom particle system for creating a smoke trail.
    /// </summary>
    class trail : ParticleSystem
    {
        public trail(Microsoft.Xna.Framework.Game game, ContentManager content)
            : base(game, content)
        { }


        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\smoke";

            settings.MaxParticles = 10000;

            settings.Duration = TimeSpan.FromSeconds(2.5);

            settings.DurationRandomness = 2;

            // A small share, 0.15, of the emitter's motion carries over, so the trail lags behind
            // a moving source.
            settings.EmitterVelocitySensitivity = 0.15f;

            settings.MinHorizontalVelocity = -0.1f;
            settings.MaxHorizontalVelocity = 0.1f;

            settings.MinVerticalVelocity = -0.1f;
            settings.MaxVerticalVelocity = 0.1f;

            // Each particle's color lies between dark gray and light gray.
            settings.MinColor =
                new Color(Color.DarkGray.ToVector3() );

            settings.MaxColor =
                new Color( Color.LightGray.ToVector3() );

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 2;
            settings.MaxStartSize = 3;

            settings.MinEndSize = 15;
            settings.MaxEndSize = 25;

            // Use non-premultiplied alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }
    }
}
