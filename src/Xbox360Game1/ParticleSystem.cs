#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
#endregion

namespace Xbox360Game1
{
    /// <summary>
    /// Base of every particle system. The particles live in a ring of ParticleVertex quads, four
    /// vertices each: [firstActiveParticle, firstNewParticle) are on the GPU, [firstNewParticle,
    /// firstFreeParticle) are added but not yet uploaded, the rest are free. The effect moves,
    /// grows, tints and fades each particle from its start values and its age, so the CPU only
    /// writes a particle once, when it is added.
    /// AddParticle is called from the physics and timer threads as well as the game loop, so
    /// adding, retiring and uploading share one lock on the particle array.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        const string effectName = "Effects\\ParticleEffect";

        ParticleSettings settings = new ParticleSettings();
        ContentManager content;
        Effect particleEffect;
        EffectParameter effectViewParameter, effectProjectionParameter, effectViewportScaleParameter, effectTimeParameter;
        ParticleVertex[] particles;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        int firstActiveParticle, firstNewParticle, firstFreeParticle;
        // Seconds since the system was last empty; it restarts at 0 then, so the floats stay exact.
        float currentTime;
        Random random = new Random();

        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            this.content = content;
        }

        /// <summary>
        /// Each system sets its own texture, sizes, colours, speeds and blending here.
        /// </summary>
        protected abstract void InitializeSettings(ParticleSettings settings);

        public override void Initialize()
        {
            InitializeSettings(settings);
            particles = new ParticleVertex[settings.MaxParticles * 4];
            // The corners never change: (-1,-1), (1,-1), (1,1), (-1,1) around the centre.
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                particles[i * 4 + 0].Corner = new Short2(-1, -1);
                particles[i * 4 + 1].Corner = new Short2(1, -1);
                particles[i * 4 + 2].Corner = new Short2(1, 1);
                particles[i * 4 + 3].Corner = new Short2(-1, 1);
            }
            base.Initialize();
        }

        protected override void LoadContent()
        {
            particleEffect = content.Load<Effect>(effectName).Clone();
            EffectParameterCollection parameters = particleEffect.Parameters;
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];
            parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["Gravity"].SetValue(settings.Gravity);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
            parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
            parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
            parameters["Texture"].SetValue(content.Load<Texture2D>(settings.TextureName));
            particleEffect.CurrentTechnique = particleEffect.Techniques["Particles"];

            vertexBuffer = new DynamicVertexBuffer(GraphicsDevice, ParticleVertex.VertexDeclaration, settings.MaxParticles * 4, BufferUsage.WriteOnly);
            // Two triangles per quad; at most 10000 particles here, so 16-bit indices suffice.
            ushort[] indices = new ushort[settings.MaxParticles * 6];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            indexBuffer = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }

        /// <summary>
        /// Ages the system and retires particles older than Duration, oldest first.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            lock (particles)
            {
                currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                float duration = (float)settings.Duration.TotalSeconds;
                while (firstActiveParticle != firstNewParticle && currentTime - particles[firstActiveParticle * 4].Time > duration)
                    firstActiveParticle = (firstActiveParticle + 1) % settings.MaxParticles;
                if (firstActiveParticle == firstFreeParticle)
                    currentTime = 0;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            lock (particles)
            {
                // Upload the particles added since the last draw; the ring may wrap past the end.
                if (firstNewParticle > firstFreeParticle)
                {
                    UploadParticles(firstNewParticle, settings.MaxParticles);
                    firstNewParticle = 0;
                }
                if (firstNewParticle < firstFreeParticle)
                    UploadParticles(firstNewParticle, firstFreeParticle);
                firstNewParticle = firstFreeParticle;

                if (firstActiveParticle != firstFreeParticle)
                {
                    GraphicsDevice device = GraphicsDevice;
                    device.BlendState = settings.BlendState;
                    device.DepthStencilState = DepthStencilState.DepthRead;
                    effectViewportScaleParameter.SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
                    effectTimeParameter.SetValue(currentTime);
                    device.SetVertexBuffer(vertexBuffer);
                    device.Indices = indexBuffer;
                    foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        if (firstActiveParticle < firstFreeParticle)
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 6, (firstFreeParticle - firstActiveParticle) * 2);
                        else
                        {
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 6, (settings.MaxParticles - firstActiveParticle) * 2);
                            if (firstFreeParticle > 0)
                                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, firstFreeParticle * 2);
                        }
                    }
                    device.BlendState = BlendState.Opaque;
                    device.DepthStencilState = DepthStencilState.Default;
                }
            }
            base.Draw(gameTime);
        }

        void UploadParticles(int start, int end)
        {
            vertexBuffer.SetData(start * 4 * ParticleVertex.SizeInBytes, particles, start * 4, (end - start) * 4,
                                 ParticleVertex.SizeInBytes, SetDataOptions.NoOverwrite);
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            effectViewParameter.SetValue(view);
            effectProjectionParameter.SetValue(projection);
        }

        /// <summary>
        /// Adds one particle. The velocity is scaled by EmitterVelocitySensitivity, then a random
        /// horizontal push in a random direction and a random vertical push are added. When the
        /// ring is full the particle is dropped.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            lock (particles)
            {
                int nextFreeParticle = (firstFreeParticle + 1) % settings.MaxParticles;
                if (nextFreeParticle == firstActiveParticle)
                    return;

                velocity *= settings.EmitterVelocitySensitivity;
                float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
                double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
                velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
                velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
                velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

                Color randomValues = new Color((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
                for (int i = 0; i < 4; i++)
                {
                    particles[firstFreeParticle * 4 + i].Position = position;
                    particles[firstFreeParticle * 4 + i].Velocity = velocity;
                    particles[firstFreeParticle * 4 + i].Random = randomValues;
                    particles[firstFreeParticle * 4 + i].Time = currentTime;
                }
                firstFreeParticle = nextFreeParticle;
            }
        }
    }
}
