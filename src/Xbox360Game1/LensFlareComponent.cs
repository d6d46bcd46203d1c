#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Xbox360Game1
{
    /// <summary>
    /// Draws the sun's glow and a row of lens flares, tinted by sunColor. The sun sits at infinity
    /// opposite LightDirection (the direction the light travels). An occlusion query counts how
    /// much of a small square around the sun is still sky at the far plane, and the glow and flares
    /// fade by that share, so terrain or tanks in front of the sun hide them. The game sets View,
    /// Projection, LightDirection and sunColor; drawing happens in base.Draw after the scene.
    /// </summary>
    public class LensFlareComponent : DrawableGameComponent
    {
        public Vector3 LightDirection = Vector3.Down;
        public Vector3 sunColor = Vector3.One;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;

        const float querySize = 100;    // side of the tested square, in pixels
        const float glowSize = 400;     // glow width, in pixels

        // Each flare: place on the line from the sun (0) through the screen centre (1), scale,
        // colour and texture index into flareTextures.
        static readonly float[] flarePlace = { -0.5f, 0.3f, 1.2f, 1.5f, 0.5f, 0.7f };
        static readonly float[] flareScale = { 0.7f, 0.4f, 1.0f, 1.5f, 0.2f, 0.3f };
        static readonly Color[] flareColor = { new Color(50, 25, 50), new Color(100, 255, 200), new Color(100, 50, 50),
                                               new Color(50, 100, 50), new Color(100, 100, 200), new Color(50, 50, 75) };
        static readonly int[] flareTexture = { 0, 0, 0, 1, 2, 2 };

        SpriteBatch spriteBatch;
        Texture2D glowTexture;
        Texture2D[] flareTextures;
        BasicEffect queryEffect;
        VertexPositionColor[] queryVertices = new VertexPositionColor[4];
        OcclusionQuery occlusionQuery;
        bool queryActive;
        float occlusionAlpha;
        BlendState noColorWrite = new BlendState { ColorWriteChannels = ColorWriteChannels.None };

        public LensFlareComponent(Game game)
            : base(game)
        {
            // After the scene, the tanks and the particles, so all of them can hide the sun.
            DrawOrder = 1000;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            glowTexture = Game.Content.Load<Texture2D>("Textures\\glow");
            flareTextures = new Texture2D[] { Game.Content.Load<Texture2D>("Textures\\flare1"),
                                              Game.Content.Load<Texture2D>("Textures\\flare2"),
                                              Game.Content.Load<Texture2D>("Textures\\flare3") };
            queryEffect = new BasicEffect(GraphicsDevice);
            queryEffect.VertexColorEnabled = true;
            occlusionQuery = new OcclusionQuery(GraphicsDevice);
        }

        public override void Draw(GameTime gameTime)
        {
            // A point at infinity: rotate by the view only, then project.
            Vector4 clip = Vector4.Transform(Vector4.Transform(new Vector4(-LightDirection, 0), View), Projection);
            if (!(clip.W > 0))
                return;
            Vector2 ndc = new Vector2(clip.X, clip.Y) / clip.W;
            Viewport viewport = GraphicsDevice.Viewport;
            Vector2 lightPosition = new Vector2(viewport.X + (ndc.X + 1) * viewport.Width / 2, viewport.Y + (1 - ndc.Y) * viewport.Height / 2);

            UpdateOcclusion(ndc, viewport);
            if (occlusionAlpha <= 0)
                return;

            Vector2 toCentre = new Vector2(viewport.X + viewport.Width / 2, viewport.Y + viewport.Height / 2) - lightPosition;
            Color tint = new Color(sunColor * occlusionAlpha);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            spriteBatch.Draw(glowTexture, lightPosition, null, tint, 0, new Vector2(glowTexture.Width, glowTexture.Height) / 2,
                             glowSize / glowTexture.Width, SpriteEffects.None, 0);
            for (int i = 0; i < flarePlace.Length; i++)
            {
                Texture2D texture = flareTextures[flareTexture[i]];
                Color color = new Color(flareColor[i].ToVector3() * sunColor * occlusionAlpha);
                spriteBatch.Draw(texture, lightPosition + toCentre * flarePlace[i], null, color, 0,
                                 new Vector2(texture.Width, texture.Height) / 2, flareScale[i], SpriteEffects.None, 0);
            }
            spriteBatch.End();
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Reads the last finished query into occlusionAlpha, then starts a new one: an invisible
        /// square at the far plane around the sun, depth-tested against the scene.
        /// </summary>
        void UpdateOcclusion(Vector2 ndc, Viewport viewport)
        {
            if (queryActive)
            {
                if (!occlusionQuery.IsComplete)
                    return;
                occlusionAlpha = Math.Min(occlusionQuery.PixelCount / (querySize * querySize), 1);
            }
            float dx = querySize / viewport.Width, dy = querySize / viewport.Height;
            queryVertices[0].Position = new Vector3(ndc.X - dx, ndc.Y - dy, 1);
            queryVertices[1].Position = new Vector3(ndc.X + dx, ndc.Y - dy, 1);
            queryVertices[2].Position = new Vector3(ndc.X - dx, ndc.Y + dy, 1);
            queryVertices[3].Position = new Vector3(ndc.X + dx, ndc.Y + dy, 1);

            GraphicsDevice.BlendState = noColorWrite;
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            queryEffect.CurrentTechnique.Passes[0].Apply();
            occlusionQuery.Begin();
            GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, queryVertices, 0, 2);
            occlusionQuery.End();
            queryActive = true;
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}
