/*
 * Configures a particle system for slow rising dust. The InitializeSettings override gives
 * particles a five-second life with a small random spread, mostly upward speed, a light upward
 * gravity and a slow spin. They grow from 1–2 to 10–20 and are drawn with additive blending, in
 * colors from a pale tan to a dark, faint orange.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
    /// <summary>
    /// Custom particle system for creating rising dust.
    /// </summary>
    public class dust : ParticleSystem
    {
        public dust(Microsoft.Xna.Framework.Game game, ContentManager content)
            : base(game, content)
        { }


        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\Smoke01";

            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(5);

            settings.DurationRandomness = 1;

            // Horizontal speed is only ±0.01, so particles rise almost straight up.
            settings.MinHorizontalVelocity = -0.01f;
            settings.MaxHorizontalVelocity = 0.01f;

            settings.MinVerticalVelocity = 0.25f;
            settings.MaxVerticalVelocity = 0.5f;

            // 0 + 0.1 is an upward gravity of 0.1, which keeps the dust climbing.
            settings.Gravity = new Vector3(0, 0f+0.1f, 0);

            settings.EndVelocity = 0.5f;

            // Orange (1, 0.65, 0) × 0.25 plus beige (about 0.96, 0.96, 0.86) × 0.5 gives roughly
            // (0.73, 0.64, 0.43), a pale tan. Black adds nothing.
            settings.MinColor =
                new Color(Color.Orange.ToVector3() * 0.25f + Color.Beige.ToVector3() * 0.5f + Color.Black.ToVector3() * 0.075f);

            // Orange × 0.015 plus orange × 0.06 is orange × 0.075, about (0.075, 0.05, 0). With
            // additive blending this is a very faint glow.
            settings.MaxColor =
                new Color(Color.Orange.ToVector3() * 0.015f + Color.Orange.ToVector3() * 0.06f + Color.Black.ToVector3() * 0.65f);

            settings.MinRotateSpeed = -0.25f;
            settings.MaxRotateSpeed = 0.25f;

            settings.MinStartSize = 1;
            settings.MaxStartSize = 2;

            settings.MinEndSize = 10;
            settings.MaxEndSize = 20;

            // Use additive blending.
            settings.BlendState = BlendState.Additive;
        }
    }
}
