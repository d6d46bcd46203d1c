using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Innovation;

namespace Xbox360Game1
{
    /// <summary>
    /// A 3D gameplay particle system; this component
    /// handles updating and drawing flame particles.
    /// </summary>
    public class FireEmitterBase : DrawableGameComponent
    {
        #region Structs

        /// <summary>
        /// Field order must match the element offsets in the static constructor: position 12 bytes,
        /// texture coordinate 8, color 4, extras 16, for a 40-byte stride.
        /// </summary>
        public struct ParticleVertex : IVertexType
        {
            Vector3     position;           //12
            Vector2     textureCoordinate;  //8
            Color       color;              //4
            Vector4     extras;             //16

            public static readonly VertexDeclaration VertexDeclaration;
            public static int SizeInBytes;

            /// <summary>
            /// The position of this vertex in 3D space.
            /// </summary>
            public Vector3 Position {
                get { return position; }
                set { position = value; }
            }
            
            /// <summary>
            /// Texture coordinates for indexing into the flame texture.
            /// </summary>
            public Vector2 TextureCoordinate
            {
                get { return textureCoordinate; }
                set { textureCoordinate = value; }
            }

            /// <summary>
            /// The Data Vector4! Y and Z hold the sprite size, and W is the alpha value!
            /// We'll use these for animations! 
            /// </summary>
            public Vector4 Data
            {
                get { return extras; }
                set { extras = value; }
            }

            /// <summary>
            /// The color desired! Could us it for LOD reasons or for time as well... GO FOR IT!
            /// </summary>
            public Color Color
            {
                get { return color; }
                set { color = value; }
            }

            public float SpriteSizeX
            {
                get { return extras.Y; }
                set { extras.Y = value; }
            }

            public float SpriteSizeY
            {
                get { return extras.Z; }
                set { extras.Z = value; }
            }

            public float AlphaValue
            {
                get { return extras.W; }
                set { extras.W = value; }
            }

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get { return VertexDeclaration; }
            }

            /// <summary>
            /// Our constructor for the ParticleVertex, could use this to add a height variable for different sized particles
            /// throughout the system.
            /// </summary>
            /// <param name="Position"></param>
            /// <param name="TextureCoordinate"></param>
            /// <param name="XYScale"></param>
            /// <param name="Color"></param>
            public ParticleVertex(Vector3 Position, Vector2 TextureCoordinate, Vector2 XYScale, Color Color)
            {
                position            = Position;
                textureCoordinate   = TextureCoordinate;
                // Extras always start at (1,1,1,1), so sprite size and alpha are 1 until Data or
                // the setters change them.
                extras              = Vector4.One;
                color               = Color;
            }

            /// <summary>
            /// Particle Vertex Declaration, declares what type of data is stored in each element of the vertex
            /// and how to access them. 
            /// </summary>

            static ParticleVertex()
            {
                // Offsets 0, 12, 20 and 24 follow the field order. Color packs into 4 bytes, and
                // extras reach the shader as TEXCOORD1. Reordering the fields without changing
                // these offsets gives the shader the wrong data.
                VertexElement[] elements = new VertexElement[]
			    {
				    new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
				    new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
				    new VertexElement(20, VertexElementFormat.Color, VertexElementUsage.Color, 0),
				    new VertexElement(24, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
			    };

                VertexDeclaration = new VertexDeclaration(elements);
                // Ten floats is 40 bytes, which equals 12 + 8 + 4 + 16.
                SizeInBytes = 10 * sizeof(Single);
            }
        }
        #endregion


        #region Fields and Properties

        // The buffer used to store the vertices
        DynamicVertexBuffer vb;
        // The buffer used to store the indices
        DynamicIndexBuffer ib;

        Camera camera;

        /// <summary>
        /// The Matrix that determines where our camera is in the game world! (also contains view position)
        /// </summary>
        public Matrix View = Matrix.Identity;

        /// <summary>
        /// The Matrix that determines our projection details, how far we can see, what is our fov, etc..
        /// </summary>
        public Matrix Projection = Matrix.Identity;

        public Vector3 ourOffset;

        /// <summary>
        /// The position of our camera! (Represents View Position in the shader)
        /// </summary>
        public Vector3 cameraPosition;

        public Vector3[] locations;

        /// <summary>
        /// Our worlds position! Used to position the particle system!
        /// </summary>
        public Vector3 myPosition;

        /// <summary>
        /// The scale of our system, applied in the world matrix when drawing!
        /// </summary>
        public float myScale;

        /// <summary>
        /// The color applied to our particles! Should stay White for basic color use, could use this to determine particle intensity
        /// since we use the alpha value to determine opacity of the particles! WOOT WOOT!
        /// </summary>
        public Color particleColor = Color.Red;

        /// <summary>
        /// The rotation of the system!
        /// </summary>
        public Matrix myRotation;

        /// <summary>
        /// Our array of particles! Each should have 4 ParticleVertex Structs in the array! 
        /// Each ParticleVertex should hold information for the particles that will be constructed in the shader! (look at the shader for
        /// more information on what we're doing with each )
        /// </summary>
        public ParticleVertex[] m_sprites;
        Texture2D[] myTexture;

        /// <summary>
        /// Number of particles, set in the constructor!
        /// </summary>
        public int partCount;

        /// <summary>
        /// The size of our particles! Effects our created billboarded quad in the vertex shader, also our ParticleVertex extra values
        /// Y and Z! (Look at ParticleVertex Struct)
        /// </summary>
        public float particleScale = 1.0f;

        /// <summary>
        /// The effect used to create our particle effect! Contains both the vertex and pixel shader, as well as all our parameters
        /// (View, Projection, EyePosition, etc...)
        /// </summary>
        Effect effect;

        Vector3 lastCamPos = Vector3.Zero;

        float ourTime = 0f;

        #endregion

        #region Constructor

        /// <summary>
        /// Our constructor! Takes in our game, the particle count, the particle locations, an offset
        /// and the color of the particles!
        /// </summary>
        /// <param name="game"></param>
        /// <param name="particleCount"></param>
        /// <param name="loc"></param>
        /// <param name="offset"></param>
        /// <param name="color"></param>
        public FireEmitterBase(Game game, int particleCount, ref Vector3[] loc, Vector3 offset, Color color)
            : base(game)
        {
            ourOffset = offset;
            locations = new Vector3[particleCount];
            // This keeps the caller's array itself. LoadParticles reads locations[i] for every
            // particle, so it must hold at least particleCount entries.
            locations = loc;

            myPosition = Vector3.Zero;
            myScale = .75f;
            myRotation = Matrix.Identity;
            partCount = particleCount;
            particleColor = color;
            // The Camera service must be registered before an emitter is constructed, or Draw has
            // no camera.
            camera = Innovation.Engine.Services.GetService<Camera>();
        }

        #endregion

        #region LoadContent

        protected override void LoadContent()
        {
            // Each emitter gets its own clone, so its world matrix and ticks don't overwrite those
            // of other emitters that share the loaded effect.
            effect = OurContent.flameEffect.Clone();

            myTexture = new Texture2D[20];

            effect.Parameters["flameTexture"].SetValue(OurContent.flameTexture);

            effect.Parameters["noiseTexture"].SetValue(OurContent.noiseTexture);
            
            // This fills m_sprites, so it has to run before vb.SetData below.
            LoadParticles();

                #region Create our index buffer for our particle quads


            //IndexBuffer is there to store our vertex rendering info, stores what index binds to what corresponding vertex. 
            //not super important with our system
            short[] indices = new short[6 * partCount];

            // Indices are shorts, so the highest vertex index 4*partCount-1 must stay at or below
            // 32767, which allows at most 8192 particles.
            for (int i = 0; i < partCount; i++)
            {
                int IBi = i * 6;
                int Ai = i * 4; //i*4 because we're creating 4 vertices for every particle...

                //New Triangle Creation!

                indices[IBi] = (short)(Ai + 0);
                // Particle 1 owns vertices 4 to 7 and index slots 6 to 11: triangles (4,5,6) and
                // (5,7,6).
                indices[IBi + 1] = (short)(Ai + 1);
                indices[IBi + 2] = (short)(Ai + 2);

                indices[IBi + 3] = (short)(Ai + 1);
                indices[IBi + 4] = (short)(Ai + 3);
                indices[IBi + 5] = (short)(Ai + 2);
            }

            //Initialize the index buffer
            ib = new DynamicIndexBuffer(Game.GraphicsDevice, IndexElementSize.SixteenBits, 6 * partCount, BufferUsage.WriteOnly);
            ib.SetData(indices);

            #endregion


                #region Lets initialize the vertex buffer for our particles

            vb = new DynamicVertexBuffer(Game.GraphicsDevice, typeof(ParticleVertex), 4 * partCount, BufferUsage.WriteOnly);
            // This is uploaded once. Particles never move on the CPU after this, and all animation
            // comes from the shader parameters.
            vb.SetData(m_sprites);

            #endregion

            base.LoadContent();
        }

        #endregion

        #region LoadParticles

        public void LoadParticles()
        {
                //Instantiation of our vertices
                m_sprites = new ParticleVertex[partCount * 4];
                float randScale = 0f;
                // A time-seeded Random gives emitters created within the same clock tick identical
                // height sequences.
                Random random = new Random();

                for (int index = 0; index < m_sprites.Length; index += 4)
                {
                    // randScale lies in [2,3), and one value is drawn per particle, so its
                    // four corners share one height.
                    randScale = 2.0f + (float)(random.NextDouble() * 1.0f);
                    for (int x = 0; x < 4; x++)
                    {

                        // X stores the particle's first vertex index (0, 4, 8...), Y the width and
                        // Z the height. For example, particleScale 1 and randScale 2.4 give a
                        // height of 2.4.
                        m_sprites[index + x].Data = new Vector4(index, particleScale, particleScale * randScale, 1);
                        // All four corners share the location point, raised by half their height:
                        // a height of 2.4 lifts it by 1.2.
                        m_sprites[index + x].Position = new Vector3( locations[(index / 4)].X, locations[index / 4].Y + (m_sprites[index+x].Data.Z/2), locations[index / 4].Z);
                        m_sprites[index + x].Color = particleColor;

                        
                        // The positions of a particle's vertices coincide, so the texture
                        // coordinate is what tells the shader which corner each vertex is.
                        switch (x)
                        {
                            case(0):
                                {
                                    m_sprites[index + x].TextureCoordinate = new Vector2(0, 0);
                                    break;
                                }
                            case(1):
                                {
                                    m_sprites[index + x].TextureCoordinate = new Vector2(3, 0);
                                    break;
                                }
                            case(2):
                                {
                                    m_sprites[index + x].TextureCoordinate = new Vector2(0, 1);
                                    break;
                                }
                            case(3):
                                {
                                    m_sprites[index + x].TextureCoordinate = new Vector2(3, 1);
                                    break;
                                }

                        }
                    }
                }
        }
        #endregion


        public override void Update(GameTime gameTime)
        {
            // Time advances per Update call, not by elapsed time. It wraps after 1500 calls, which
            // is 25 seconds at 60 updates per second, and the shader's ticks jump back to 0.
            ourTime += 0.05f;
            if (ourTime >= 75)
                ourTime = 0;
            // Starting from 0.75, the scale reaches 0 after 750 updates and stays there.
            myScale = MathHelper.Max(myScale - 0.001f, 0);
            effect.Parameters["ticks"].SetValue(ourTime);    // this actual makes the flames "flicker" and make and move flame shapes.
            base.Update(gameTime);
            
        }


        public override void Draw(GameTime gameTime)
        {
            try
            {
                // vb stays null until LoadContent runs, so earlier Draw calls render nothing.
                if (vb != null)
                {
                    // Set our vertex buffer and index buffer
                    Game.GraphicsDevice.SetVertexBuffer(vb);
                    Game.GraphicsDevice.Indices = ib;

                    // Determine position of emitter in world space
                    Matrix worldPos = Matrix.CreateScale(myScale) * myRotation * Matrix.CreateTranslation(ourOffset);

                    Matrix viewProjection = camera.View * camera.Projection;

                    effect.Parameters["world"].SetValue(worldPos);
                    effect.Parameters["world2"].SetValue(Matrix.Identity);

                    effect.Parameters["vp"].SetValue(viewProjection);

                    effect.Parameters["EyePosition"].SetValue(-camera.Position);
                    effect.Parameters["flameColor"].SetValue(Color.White.ToVector4());
                    effect.Parameters["noiseStrength"].SetValue(1f);
                    effect.Parameters["noiseFreq"].SetValue(0.1f);
                    effect.Parameters["timeScale"].SetValue(2f);

                    SetParticleRenderStates(Game.GraphicsDevice.RasterizerState);

                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        // For example, 10 particles draw 40 vertices as 20 triangles from 60
                        // indices.
                        Game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4 * partCount, 0, partCount * 2); // 2 triangles per particle == 6 indices
                        pass.Apply();
                    }
                    // Opaque blend and depth writes are set back for whatever draws next.
                    GraphicsDevice.BlendState = BlendState.Opaque;
                    GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                }
            }
            catch
            {
            }
        }

        private void SetParticleRenderStates(RasterizerState renderState)
        {
            // Additive blending makes overlapping flames brighten, and their draw order doesn't
            // matter.
            GraphicsDevice.BlendState = BlendState.Additive;

            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
        }
    }
}
