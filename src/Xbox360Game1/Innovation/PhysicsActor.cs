using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Collision;

namespace Innovation
{
    /// <summary>
    /// A drawable object with a physics body: a city structure, a brick, a crate or a missile.
    /// It carries the game data the missions read (team, description, explosive power, damage),
    /// takes damage, and reports its destruction through notifyComplete and Changed.
    /// </summary>
    public class PhysicsActor : Component, IDisposable
    {
        public delegate void ChangedEventHandler(CollisionSkin collidee);
        public delegate void Complete(int id);
        /// <summary>
        /// Raised once with the actor's own skin when it is destroyed or, for a missile, when it
        /// strikes something.
        /// </summary>
        public event ChangedEventHandler Changed;
        /// <summary>
        /// Raised once with the object's index (skin ID % 100) when it is destroyed.
        /// </summary>
        public event Complete notifyComplete;

        PhysicsObject physicsObject;
        public Controller2 theController;

        // Game data
        public string description = "";
        public string name;
        public int team = 0;
        public float explosivePower = 0;
        public float avoid = 1.0f;
        public float distanceFactor = 1.0f;
        // Whole damage points: Integrity is shown as (maxDamage - damage) / maxDamage. A
        // maxDamage of 0 means the object cannot be destroyed.
        public int maxDamage = 0;
        public int damage = 0;
        float damageTaken = 0;
        public int cyl = 0;
        public bool isVisible = false;

        // Drawing
        public Model model;
        public Model model2;
        public Model model3;
        public string technique;
        public int numEffect = 0;
        public Texture2D[] tex;
        public Texture2D bmp;
        public Texture2D brick;
        public Texture2D bump;
        public int ourDetail = 0;
        public Effect ourEffect;
        public Vector3 ourScale = Vector3.One;
        public Vector3 offset = Vector3.Zero;
        public Matrix tempRotation = Matrix.Identity;
        public Vector3 sunDirection = Vector3.Down;
        public Vector4 sunColor = Vector4.One;
        public TextureCube skyboxTexture;
        public TextureCube skyboxTextures2;
        // The size of the object: the box is drawn this size, and the AI steers around it.
        public Vector3 Scale = Vector3.One;
        Matrix[] transforms;
        float spin = 0;
        bool spinning = false;

        // Point-light flash from nearby blasts and shots
        Vector3 flashPosition;
        int flashTime = 0, flashLeft = 0;
        float flashAmp = 0;

        static BasicEffect boxEffect;
        static VertexPositionNormalTexture[] boxVertices;
        static short[] boxIndices;

        public PhysicsActor(Model model, PhysicsObject physicsObject)
        {
            this.model = model;
            this.physicsObject = physicsObject;
        }

        public PhysicsObject PhysicsObject
        {
            get { return physicsObject; }
        }

        public Vector3 Position
        {
            get { return physicsObject.Body.Position; }
            set { physicsObject.Body.Position = value; }
        }

        /// <summary>
        /// Dead skins are ignored by collisions and no longer drawn.
        /// </summary>
        public bool alive
        {
            get { return physicsObject.CollisionSkin.alive; }
            set { physicsObject.CollisionSkin.alive = value; }
        }

        #region Damage and collisions

        /// <summary>
        /// Adds damage; reaching maxDamage destroys the object once: it dies, notifyComplete
        /// reports its index and Changed its skin, so the blast is set off.
        /// </summary>
        public void addDamage(float d)
        {
            if (maxDamage <= 0 || !alive) return;
            damageTaken += d;
            damage = (int)Math.Min(damageTaken, maxDamage);
            if (damageTaken < maxDamage) return;
            alive = false;
            if (notifyComplete != null)
            {
                notifyComplete(physicsObject.CollisionSkin.ID % 100);
                notifyComplete = null;
            }
            if (Changed != null)
            {
                Changed(physicsObject.CollisionSkin);
                Changed = null;
            }
        }

        /// <summary>
        /// Collision callback of a structure: a live shell (IDs 200-299) costs one damage point
        /// and is spent, as it is when it strikes a tank.
        /// </summary>
        public bool handleCollisionDetection(CollisionSkin owner, CollisionSkin collidee)
        {
            if (collidee.ID >= 200 && collidee.ID < 300 && collidee.alive)
            {
                collidee.alive = false;
                collidee.Owner.Immovable = true;
                addDamage(1f);
            }
            return true;
        }

        /// <summary>
        /// Collision callback of a fired missile: the first contact sets it off through Changed.
        /// The physical response is left to the missile's other handler.
        /// </summary>
        public bool killDetection(CollisionSkin owner, CollisionSkin collidee)
        {
            if (Changed != null)
            {
                Changed(owner);
                Changed = null;
            }
            return true;
        }

        /// <summary>
        /// Lights the object for time frames from pos, if it lies within range, fading from amp.
        /// </summary>
        public void collisionTimerStart(Vector3 pos, int time, float range, float amp)
        {
            if (Vector3.Distance(pos, Position) > range) return;
            flashPosition = pos;
            flashTime = flashLeft = time;
            flashAmp = amp;
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Starts the spinning part (bone "Cylinder01", the radar dish).
        /// </summary>
        public void animate()
        {
            spinning = true;
        }

        /// <summary>
        /// Sets the constant parameters of a normal-mapped model's effect.
        /// </summary>
        public void setParameters()
        {
            if (model2 == null) return;
            foreach (ModelMesh mesh in model2.Meshes)
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["normalTexture"].SetValue(bmp);
                    effect.Parameters["lightDir"].SetValue(-sunDirection);
                    effect.Parameters["ambientColor"].SetValue(sunColor * .25f);
                    effect.Parameters["diffuseColor"].SetValue(sunColor * .75f);
                    effect.Parameters["specularColor"].SetValue(sunColor);
                    effect.Parameters["alphaFactor"].SetValue(1f);
                    effect.Parameters["reflectionCubeTexture"].SetValue(skyboxTexture);
                    effect.Parameters["NormalizeCubeTexture"].SetValue(skyboxTextures2);
                }
        }

        /// <summary>
        /// Draws with the main view.
        /// </summary>
        public void Draw()
        {
            Camera camera = Engine.Services.GetService<Camera>();
            Draw(camera.View, camera.Projection, camera.Position);
        }

        /// <summary>
        /// Draws with the gunner's view, for the inset window.
        /// </summary>
        public void Draw2()
        {
            Camera camera = Engine.Services.GetService<Camera>();
            Draw(camera.View2, camera.Projection2, camera.Position2);
        }

        void Draw(Matrix view, Matrix projection, Vector3 eye)
        {
            try
            {
                if (!Enabled || !alive) return;
                Matrix world = tempRotation * Matrix.CreateTranslation(offset) * physicsObject.Body.Orientation * Matrix.CreateTranslation(physicsObject.Body.Position);
                if (spinning) spin += .02f;

                if (model != null)
                {
                    Model m = model;
                    if (transforms == null || transforms.Length < m.Bones.Count) transforms = new Matrix[m.Bones.Count];
                    m.CopyAbsoluteBoneTransformsTo(transforms);
                    foreach (ModelMesh mesh in m.Meshes)
                    {
                        Matrix bone = transforms[mesh.ParentBone.Index];
                        if (spinning && mesh.ParentBone.Name == "Cylinder01") bone = Matrix.CreateRotationY(spin) * bone;
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.DirectionalLight0.Direction = sunDirection;
                            effect.World = bone * Matrix.CreateScale(ourScale) * world;
                            effect.View = view;
                            effect.Projection = projection;
                        }
                        mesh.Draw();
                    }
                }
                else if (model2 != null)
                {
                    if (transforms == null || transforms.Length < model2.Bones.Count) transforms = new Matrix[model2.Bones.Count];
                    model2.CopyAbsoluteBoneTransformsTo(transforms);
                    int i = 0;
                    foreach (ModelMesh mesh in model2.Meshes)
                    {
                        // The effect is shared by every structure of this kind, so the per-object
                        // values are set before each mesh is drawn.
                        foreach (Effect effect in mesh.Effects)
                        {
                            effect.CurrentTechnique = effect.Techniques[technique];
                            effect.Parameters["world"].SetValue(transforms[mesh.ParentBone.Index] * Matrix.CreateScale(ourScale) * world);
                            effect.Parameters["viewProj"].SetValue(view * projection);
                            effect.Parameters["viewInverse"].SetValue(Matrix.Invert(view));
                            if (tex != null && tex.Length > 0) effect.Parameters["diffuseTexture"].SetValue(tex[i % tex.Length]);
                        }
                        mesh.Draw();
                        i++;
                    }
                }
                else
                    DrawBox(Matrix.CreateScale(Scale) * world, view, projection, eye);
            }
            catch { }
        }

        /// <summary>
        /// Objects without a model (walls, plain blocks) are drawn as a textured box: with their
        /// own bump-mapping effect when they have one, otherwise with a basic effect.
        /// </summary>
        void DrawBox(Matrix world, Matrix view, Matrix projection, Vector3 eye)
        {
            GraphicsDevice device = Engine.GraphicsDevice;
            if (boxVertices == null) BuildBox();
            Effect effect = ourEffect;
            if (effect != null)
            {
                float flash = flashLeft > 0 ? flashAmp * flashLeft-- / flashTime : 0;
                effect.CurrentTechnique = effect.Techniques["PointLight"];
                effect.Parameters["xWorld"].SetValue(world);
                effect.Parameters["xView"].SetValue(view);
                effect.Parameters["xProjection"].SetValue(projection);
                effect.Parameters["cameraPos"].SetValue(eye);
                effect.Parameters["xTexture"].SetValue(brick);
                effect.Parameters["xBumpMap"].SetValue(bump);
                effect.Parameters["xLightDirection"].SetValue(sunDirection);
                effect.Parameters["xTexStretch"].SetValue((float)Math.Max(1, ourDetail));
                effect.Parameters["xTexStretchBump"].SetValue((float)Math.Max(1, ourDetail));
                effect.Parameters["vecLightPos"].SetValue(Position - sunDirection * 10f);
                effect.Parameters["vecLightPos2"].SetValue(flashPosition);
                effect.Parameters["LightRange"].SetValue(15f);
                effect.Parameters["LightColorDirectional"].SetValue(Vector4.One * .5f);
                effect.Parameters["LightColor"].SetValue(new Vector4(1f, .5f, .15f, 1f) * 2f * flash);
            }
            else
            {
                if (boxEffect == null || boxEffect.GraphicsDevice != device) boxEffect = new BasicEffect(device);
                boxEffect.EnableDefaultLighting();
                boxEffect.DirectionalLight0.Direction = sunDirection;
                boxEffect.TextureEnabled = brick != null;
                boxEffect.Texture = brick;
                boxEffect.World = world;
                boxEffect.View = view;
                boxEffect.Projection = projection;
                effect = boxEffect;
            }
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, boxVertices, 0, 24, boxIndices, 0, 12);
            }
        }

        /// <summary>
        /// A unit cube centred on the origin: four corners and two triangles per face.
        /// </summary>
        static void BuildBox()
        {
            Vector3[] normals = { Vector3.Up, Vector3.Down, Vector3.Left, Vector3.Right, Vector3.Forward, Vector3.Backward };
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[24];
            short[] indices = new short[36];
            for (int f = 0; f < 6; f++)
            {
                Vector3 n = normals[f];
                Vector3 u = new Vector3(n.Y, n.Z, n.X);
                Vector3 v = Vector3.Cross(n, u);
                for (int c = 0; c < 4; c++)
                {
                    float a = c == 1 || c == 2 ? 1 : -1, b = c >= 2 ? 1 : -1;
                    vertices[f * 4 + c] = new VertexPositionNormalTexture((n + a * u + b * v) * .5f, n, new Vector2((a + 1) * .5f, (b + 1) * .5f));
                }
                // Clockwise seen from outside, the front face under the default culling.
                short[] face = { 0, 2, 1, 0, 3, 2 };
                for (int k = 0; k < 6; k++) indices[f * 6 + k] = (short)(f * 4 + face[k]);
            }
            boxIndices = indices;
            boxVertices = vertices;
        }

        #endregion

        public void Dispose()
        {
            if (ourEffect != null) ourEffect.Dispose();
            ourEffect = null;
            Changed = null;
            notifyComplete = null;
        }
    }
}
