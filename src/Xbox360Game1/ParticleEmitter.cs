#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace Xbox360Game1
{
    /// <summary>
    /// Leaves a steady stream of particles behind a moving object: each Update spaces
    /// particlesPerSecond particles evenly along the path from the last position to the new one,
    /// each moving with the object's velocity. Time not used up carries over to the next Update.
    /// </summary>
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;
        float timeBetweenParticles;
        Vector3 previousPosition;
        float timeLeftOver;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            timeBetweenParticles = 1.0f / particlesPerSecond;
            previousPosition = initialPosition;
        }

        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (elapsedTime > 0)
            {
                Vector3 velocity = (newPosition - previousPosition) / elapsedTime;
                float timeToSpend = timeLeftOver + elapsedTime;
                float currentTime = -timeLeftOver;
                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;
                    particleSystem.AddParticle(Vector3.Lerp(previousPosition, newPosition, currentTime / elapsedTime), velocity);
                }
                timeLeftOver = timeToSpend;
            }
            previousPosition = newPosition;
        }
    }
}
