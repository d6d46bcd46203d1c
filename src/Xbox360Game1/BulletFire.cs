/*
 * Configures a particle system for a short yellow-gold flash. The InitializeSettings override
 * fills in ParticleSettings: particles live a tenth of a second, barely move, grow from 0.5 to 2
 * and are drawn with additive blending.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Xbox360Game1
{
    /// <summary>
    /// Custom particle system for creating a short muzzle flash.
    /// </summary>
    class BulletFire : ParticleSystem
    {
        public BulletFire(Microsoft.Xna.Framework.Game game, ContentManager content)
            : base(game, content)
        { }


        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\explosion2";

            settings.MaxParticles = 500;

            settings.Duration = TimeSpan.FromSeconds(0.1f);
            // With no duration randomness, every flash particle keeps the fixed 0.1 s lifetime.
            settings.DurationRandomness = 0;

            // Min and max are both 0.01, so horizontal speed does not vary, and the vertical range
            // of ±0.01 is just as small.
            settings.MinHorizontalVelocity = 0.01f;
            settings.MaxHorizontalVelocity = 0.01f;

            settings.MinVerticalVelocity = -0.01f;
            settings.MaxVerticalVelocity = 0.01f;

            
            settings.EndVelocity = 2.0f;

            settings.MinColor = Color.Yellow;
            settings.MaxColor = Color.Gold;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 0.5f;
            settings.MaxStartSize = 0.5f;

            // Start and end sizes are fixed, so every particle grows the same way, from 0.5 to 2.
            settings.MinEndSize = 2;
            settings.MaxEndSize = 2;

            // Use additive blending.
            settings.BlendState = BlendState.Additive;
        }
    }
}
