using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game1
{
    /// <summary>
    /// Settings class describes all the tweakable options
    /// used to control the appearance of a particle system.
    /// </summary>
    public class ParticleSettings
    {
        /// <summary>
        /// Name of the texture used by the particle system.
        /// </summary>
        public string TextureName = null;


        /// <summary>
        /// Maximum number of particles that can be displayed at one time.
        /// </summary>
        public int MaxParticles = 100;


        /// <summary>
        /// How long these particles will last.
        /// </summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1);


        /// <summary>
        /// If greater than zero, some particles will last a shorter time than others.
        /// </summary>
        public float DurationRandomness = 0;


        /// <summary>
        /// Controls how much particles are influenced by the velocity of the object
        /// which created them. You can see this in action with the explosion effect,
        /// where the flames continue to move in the same direction as the rocket that
        /// was fired, while the smoke trails behind. The
        /// ParticleSystem.EmitterVelocity property
        /// controls the velocity of the emitting object (particles inherit the summed
        /// velocities of all their enabled emitters).
        /// </summary>
        public float EmitterVelocitySensitivity = 1;


        /// <summary>
        /// Range of values controlling the particle velocity in the X and Z directions.
        /// Values for individual particles are randomly chosen from somewhere between
        /// these limits.
        /// </summary>
        public float MinHorizontalVelocity = 0;
        /// <summary>
        /// The explosion and spark systems here set symmetric ranges such as -3 to 3, so particles
        /// can move either way. A system can also set a range of only positive values, as one
        /// system here does. Leaving both at 0 gives no horizontal speed of its own, and the
        /// particle then moves only by inherited emitter velocity and gravity.
        /// </summary>
        public float MaxHorizontalVelocity = 0;


        /// <summary>
        /// Range of values controlling the particle velocity in the Y direction.
        /// Values for individual particles are randomly chosen from somewhere between
        /// these limits.
        /// </summary>
        public float MinVerticalVelocity = 0;
        /// <summary>
        /// Vertical speed is combined with Gravity over the particle's life. For example, the spark
        /// system starts its particles between -3 and 3 and pulls them down with a gravity of -1.5
        /// on Y. With all of these defaults left at zero, a particle has no vertical motion except
        /// what it inherits from its emitter, scaled by EmitterVelocitySensitivity.
        /// </summary>
        public float MaxVerticalVelocity = 0;


        /// <summary>
        /// Direction and strength of the gravity or wind effect. This can be used
        /// to make the particles drift downward like snow or rise upward like flames.
        /// Use zero for a closed system in which particles fly in all directions.
        /// </summary>
        public Vector3 Gravity = Vector3.Zero;


        /// <summary>
        /// Controls how the particle velocity will change over their lifetime. If set
        /// to 1, particles will keep going at the same speed as when they were created.
        /// If set to 0, particles will slow down as they move. If set to 2, particles
        /// will speed up as they get older.
        /// </summary>
        public float EndVelocity = 1;


        /// <summary>
        /// Range of values controlling the particle color. Values for
        /// individual particles are randomly chosen from somewhere between
        /// these limits.
        /// </summary>
        public Color MinColor = Color.White, MaxColor = Color.White;


        /// <summary>
        /// Range of values controlling how fast the particles rotate. Values for
        /// individual particles are randomly chosen from somewhere between
        /// these limits. If both these values are set to 0, the particle system
        /// will automatically switch to oriented mode, which aligns each particle
        /// to face the camera.
        /// </summary>
        public float MinRotateSpeed = 0, MaxRotateSpeed = 0;


        /// <summary>
        /// Range of values controlling how large the particles are when first created.
        /// Values for individual particles are randomly chosen from somewhere between
        /// these limits.
        /// </summary>
        public float MinStartSize = 100, MaxStartSize = 100;


        /// <summary>
        /// Range of values controlling how large the particles are when they
        /// reach the end of their life. Values for individual particles are
        /// randomly chosen from somewhere between these limits.
        /// </summary>
        public float MinEndSize = 100, MaxEndSize = 100;


        /// <summary>
        /// Alpha blending settings.
        /// </summary>
        public BlendState BlendState = BlendState.NonPremultiplied;
    }
}
