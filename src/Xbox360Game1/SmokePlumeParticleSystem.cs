/*
 * Sets up a smoke plume effect by overriding the settings hook of the particle system it derives
 * from, filling in the passed-in settings with a texture, a particle count, a lifetime, and ranges
 * for velocity, color, rotation and size.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
	class SmokePlumeParticleSystem : ParticleSystem
	{

		public SmokePlumeParticleSystem(Game game, ContentManager content)
			: base(game, content)
		{
		}


		protected override void InitializeSettings(ParticleSettings settings)
		{
			settings.TextureName = "ParticleSystemsTextures\\smoke2";

			settings.MaxParticles = 3000;

			settings.Duration = TimeSpan.FromSeconds(5);

			settings.DurationRandomness = 3;

			settings.MinHorizontalVelocity = -.05f;
			settings.MaxHorizontalVelocity = 0.05f;

			settings.MinVerticalVelocity = 0.1f;
			settings.MaxVerticalVelocity = 0.25f;

			settings.Gravity = new Vector3(.5f, .5f, 0);

			settings.EndVelocity = 1f;


            //Changed each value from 255 to 1f on the colors to fit Color Constructor...
			settings.MinColor = new Color(new Vector4(Color.Black.ToVector3(), 1f));
			// The two colors differ in alpha as well as shade: black is fully opaque, while dark
			// gray has an alpha of 0.1.
			settings.MaxColor = new Color(new Vector4(Color.DarkGray.ToVector3(), 0.1f));

			
			settings.MinRotateSpeed = -1;
			settings.MaxRotateSpeed = 1;

			settings.MinStartSize = 0.5f;
			settings.MaxStartSize = 1f;

			// End sizes of 10 to 20 are 10 to 40 times the start sizes of 0.5 to 1, since 10 / 1 =
			// 10 and 20 / 0.5 = 40.
			settings.MinEndSize = 10f;
			settings.MaxEndSize = 20f;

			// Use alpha blending.
			settings.BlendState = BlendState.NonPremultiplied;
		}
	}
}
