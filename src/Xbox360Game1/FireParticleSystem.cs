/*
 * Configures a particle system for fire by filling in the base class's ParticleSettings:
 * short-lived particles that start small, drift sideways, are pushed upward by positive gravity
 * and grow large as they age. The particles are drawn with additive blending.
 */
namespace Xbox360Game1
{
 #region Using Statements
 using System;
 using Microsoft.Xna.Framework;
 using Microsoft.Xna.Framework.Audio;
 using Microsoft.Xna.Framework.Content;
 using Microsoft.Xna.Framework.GamerServices;
 using Microsoft.Xna.Framework.Graphics;
 using Microsoft.Xna.Framework.Input;
 using Microsoft.Xna.Framework.Media;
 #endregion Using Statements
 class FireParticleSystem : ParticleSystem
 {
  public FireParticleSystem(Game game, ContentManager content)
   : base(game, content)
  { }
  protected override void InitializeSettings(ParticleSettings settings)
  {
   settings.TextureName = @"ParticleSystemsTextures\Flame02";
   settings.MaxParticles = 5000;
   // Each particle lives about one second, and DurationRandomness of 0.1 lets that lifetime vary
   // slightly.
   settings.Duration = TimeSpan.FromSeconds(1);
   settings.DurationRandomness = 0.1f;
   settings.MinHorizontalVelocity = -0.05f;
   settings.MaxHorizontalVelocity = 0.05f;

   settings.MinVerticalVelocity = -0.1f;
   settings.MaxVerticalVelocity = 0.5f;
   // Gravity is +0.25 on Y, so particles accelerate upward. Start speeds of -0.1 to 0.5 already
   // lean mostly upward.
   settings.Gravity = new Vector3(0,0.25f, 0);
   // Both colors are blends toward black: MinColor is 90% dark gray and MaxColor only 10% red.
   // Under additive blending each particle adds a dim contribution, and brightness builds where
   // many overlap.
   settings.MinColor = new Color(Color.DarkGray.ToVector3() * 0.9f +
         Color.Black.ToVector3() * 0.1f);

   settings.MaxColor = new Color(Color.Red.ToVector3() * 0.1f +
         Color.Black.ToVector3() * 0.9f);

   settings.MinRotateSpeed = -0.1f;
   settings.MaxRotateSpeed = 0.1f;

   settings.MinStartSize = 0.1f;
   settings.MaxStartSize = 0.2f;
   // End sizes of 5 to 10 against start sizes of 0.1 to 0.2 mean each particle widens roughly
   // fifty-fold over its life.
   settings.MinEndSize = 5f;
   settings.MaxEndSize = 10f;
   settings.BlendState= BlendState.Additive;
  }
 }
}
