/*
 * Wraps an XNA Model with a position, per-axis rotation, scale, emissive colour, alpha and
 * specular power, and renders it through each mesh's BasicEffect. Callers set this state through
 * the properties and call a Draw overload each frame with a camera that supplies view and
 * projection. Both overloads first write the world matrix and material settings into every effect,
 * then draw every mesh in a second pass. The untextured overload also sets black distance fog; the
 * textured one enables the given texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;


    public class Figure
    {
        Model model;
        Vector3 position;
        float rotateX;
        float rotateY;
        float rotateZ;
        Vector3 scale;
        Vector3 emissive;
        
        float alpha = 1.0f;
        float specularPower = 10.0f;
        bool use_defaultlight;

        public Vector3 Position { get { return position; } set { position = value; } }
        public float PositionX { get { return position.X; } set { position.X = value; } }
        public float PositionY { get { return position.Y; } set { position.Y = value; } }
        public float PositionZ { get { return position.Z; } set { position.Z = value; } }
        public float RotateX { get { return rotateX; } set { rotateX = value; } }
        public float RotateY { get { return rotateY; } set { rotateY = value; } }
        public float RotateZ { get { return rotateZ; } set { rotateZ = value; } }
        public Vector3 Scale { get { return scale; } set { scale = value; } }
        public float ScaleX { get { return scale.X; } set { scale.X = value; } }
        public float ScaleY { get { return scale.Y; } set { scale.Y = value; } }
        public float ScaleZ { get { return scale.Z; } set { scale.Z = value; } }
        public Vector3 Emissive { get { return emissive; } set { emissive = value; } }
        public float EmissiveR { get { return emissive.X; } set { emissive.X = value; } }
        public float EmissiveG { get { return emissive.Y; } set { emissive.Y = value; } }
        public float EmissiveB { get { return emissive.Z; } set { emissive.Z = value; } }
        public float Alpha { get { return alpha; } set { alpha = value; } }
        public float SpecularPower { get { return specularPower; } set { specularPower = value; } }
        public bool Use_defaultlight { set { use_defaultlight = value; } }
        

        /// <summary>
        /// Starts at the origin, unrotated, at unit scale, with default lighting. Emissive stays
        /// zero, alpha 1 and specular power 10.
        /// </summary>
        public Figure(Model model)
        {
            this.model = model;

            this.position = new Vector3(0, 0, 0);
            this.rotateX = 0;
            this.rotateY = 0;
            this.rotateZ = 0;
            this.scale = new Vector3(1, 1, 1);
            this.use_defaultlight = true;
        }

        public void Draw(Camera camera)
        {

            Matrix S = Matrix.CreateScale(scale);
            Matrix R = Matrix.CreateRotationX(this.rotateX) * Matrix.CreateRotationY(this.rotateY) * Matrix.CreateRotationZ(this.rotateZ);
            Matrix T = Matrix.CreateTranslation(position);
            // XNA multiplies row vectors, so vertices are rotated (X, then Y, then Z), then
            // scaled, then translated. Because scaling comes after rotation, an uneven scale
            // stretches along world axes rather than the model's own.
            Matrix world = (R)  * (S) * (T);


            foreach (ModelMesh mesh in this.model.Meshes)
            {
                
                 foreach(Effect effect in mesh.Effects)
                {
                    // The cast throws InvalidCastException if a mesh uses an effect other than
                    // BasicEffect.
                    BasicEffect basiceffect = (BasicEffect)effect;
                    // Clearing Use_defaultlight only skips this call; nothing here switches
                    // lighting off.
                    if (use_defaultlight) { basiceffect.EnableDefaultLighting(); }
                    basiceffect.World = world;
                    

                   basiceffect.View = camera.View;
                   basiceffect.Projection = camera.Projection;
                    
                    // Fog fades to black between distances 25 and 27 from the camera, so anything
                    // past 27 is drawn fully black.
                    basiceffect.FogEnabled = true; basiceffect.FogColor = new Vector3(0,0,0); basiceffect.FogStart = 25; basiceffect.FogEnd = 27;
                    basiceffect.Alpha = this.alpha;
                    basiceffect.EmissiveColor = this.emissive;
                    basiceffect.SpecularPower = specularPower;
                    // The factors multiply out to (0, 0, -0.7), a light shining along negative Z.
                    basiceffect.DirectionalLight0.Direction = new Vector3(0f*-0.7f, -0f *-0.7f, 1f * -0.7f);
                    
                }
            }
            foreach (ModelMesh mesh in this.model.Meshes)
            {
                mesh.Draw();
            }
        }
        public void Draw(Camera camera,Texture2D texture)
        {

            Matrix S = Matrix.CreateScale(this.scale);
            Matrix R = Matrix.CreateRotationX(this.rotateX) * Matrix.CreateRotationY(this.rotateY) * Matrix.CreateRotationZ(this.rotateZ);
            Matrix T = Matrix.CreateTranslation(position);
            Matrix world = (R) * (S) * (T);


            foreach (ModelMesh mesh in this.model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basiceffect = (BasicEffect)effect;
                    if (use_defaultlight) { basiceffect.EnableDefaultLighting(); }
                    basiceffect.World = world;
                  

                   basiceffect.View = camera.View;
                   basiceffect.Projection = camera.Projection;

                    // This overload leaves fog untouched, so the fog settings are whatever the
                    // effect already held.
                    basiceffect.TextureEnabled = true;
                    basiceffect.Texture = texture;
                    basiceffect.Alpha = alpha;
                    basiceffect.EmissiveColor = emissive;
                    basiceffect.SpecularPower = specularPower;
                    basiceffect.DirectionalLight0.Direction = new Vector3(0f * -0.7f, -0f * -0.7f, 1f * -0.7f);

                }
            }
            foreach (ModelMesh mesh in this.model.Meshes)
            {
                mesh.Draw();
            }
        }
    }
