/*
 * Configures a particle system of dark, smoke-textured puffs that gravity pulls down as they grow.
 */
namespace Xbox360Game1
{
    class mud: ParticleSystem
    {
        public mud(Microsoft.Xna.Framework.Game game, Microsoft.Xna.Framework.Content.ContentManager content) : base(game, content) { }
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "ParticleSystemsTextures\\smoke02";
            // Up to 1000 particles are live at once, each lasting about three seconds with 0.5
            // duration randomness.
            settings.MaxParticles = 1000;
            settings.Duration = System.TimeSpan.FromSeconds(3);
            settings.DurationRandomness = 0.5f;
            settings.MinHorizontalVelocity = -1.0f;
            settings.MaxHorizontalVelocity = 1.0f;
            settings.MinVerticalVelocity = 0.5f;
            settings.MaxVerticalVelocity = 2.0f;
            // A downward pull of 12 on Y outweighs the 0.5 to 2 upward launch speed, drawing puffs
            // back down.
            settings.Gravity = new Microsoft.Xna.Framework.Vector3(0, -12, 0);
            settings.EndVelocity = 4.0f;
            settings.MinColor = Microsoft.Xna.Framework.Color.DarkGray;
            settings.MaxColor = Microsoft.Xna.Framework.Color.Black;
            settings.MinRotateSpeed = 0.00f;
            settings.MaxRotateSpeed = 0.00f;
            // Sizes are given over 5000: 0.02 to 0.05 at the start and 0.15 to 0.25 at the end.
            settings.MinStartSize = 100 / 5000f;
            settings.MaxStartSize = 250 / 5000f;
            settings.MinEndSize = 750 / 5000f;
            settings.MaxEndSize = 1250 / 5000f;
            settings.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend;
        }
    }
}
