/*
 * Configures a ParticleSystem for short, dark smoke puffs; only InitializeSettings is overridden,
 * filling the settings object the base class reads with texture, particle cap, lifetime, velocity
 * ranges, colours, rotation, sizes and blend state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Xbox360Game1
{
    class OpenSmoke : ParticleSystem
    {
        public OpenSmoke(Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = @"ParticleSystemsTextures\smoke";

            settings.MaxParticles = 1000;
            // Each particle lives 0.3 seconds, with the count capped at 1000.
            settings.Duration = TimeSpan.FromSeconds(.3);
            settings.MinHorizontalVelocity = 0.2f;
            settings.MaxHorizontalVelocity = 0.5f;
            settings.MinVerticalVelocity = -0.5f;
            settings.MaxVerticalVelocity = 0.5f;
            settings.EndVelocity = 1f;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Black;

            settings.MinRotateSpeed = 0f;
            settings.MaxRotateSpeed = 0f;

            // Every puff starts at a fixed 0.05 and grows to between 1 and 2.5, so it expands 20
            // to 50 times within its lifetime.
            settings.MinStartSize = .05f;
            settings.MaxStartSize = .05f;

            settings.MinEndSize = 1;
            settings.MaxEndSize = 2.5f;

            settings.BlendState = BlendState.NonPremultiplied;
        }
    }
}
