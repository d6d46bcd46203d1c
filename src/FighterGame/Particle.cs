/*
 * Moves and draws one particle: a model drawn as a camera-facing billboard that drifts by a fixed
 * velocity on each update, fades as it ages and can be reset to its start. The constructor records
 * the start position. update advances age and position, isdead compares age with lifetime, and
 * Draw turns age into the effect alpha. regenelate returns the particle to its saved start so it
 * can be used again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FighterGame
{
    class particle
    {
        Model model;

        Vector3 position;
        /// <summary>
        /// Copy of the constructor's position; regenelate restores it, and later moves never change
        /// it.
        /// </summary>
        Vector3 position_origin;

        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }
        
        /// <summary>
        /// A property returns a Vector3 copy, so Position.X = v would not compile; these setters
        /// change one component of the field in place.
        /// </summary>
        public float PositionX
        {
            set { position.X = value; }
            get { return position.X; }
        }
        public float PositionY
        {
            set { position.Y = value; }
            get { return position.Y; }
        }
        public float PositionZ
        {
            set { position.Z = value; }
            get { return position.Z; }
        }

        float rotateX;
        float rotateY;
        float rotateZ;

        public float RotateX
        {
            get { return rotateX; }
            set { rotateX = value; }
        }
        public float RotateY
        {
            get { return rotateY; }
            set { rotateY = value; }
        }
        public float RotateZ
        {
            get { return rotateZ; }
            set { rotateZ = value; }
        }


        Vector3 scale;

        public Vector3 Scale
        {
            get { return scale; }
            set { scale = value; }
        }
        public float ScaleX
        {
            set { scale.X = value; }
            get { return scale.X; }
        }
        public float ScaleY
        {
            set { scale.Y = value; }
            get { return scale.Y; }
        }
        public float ScaleZ
        {
            set { scale.Z = value; }
            get { return scale.Z; }
        }

        Vector3 emissive;

        public Vector3 Emissive
        {
            set { emissive = value; }
            get { return emissive; }
        }
        public float EmissiveR
        {
            set { emissive.X = value; }
            get { return emissive.X; }
        }
        public float EmissiveG
        {
            set { emissive.Y = value; }
            get { return emissive.Y; }
        }
        public float EmissiveB
        {
            set { emissive.Z = value; }
            get { return emissive.Z; }
        }

        float alpha = 1;

        public float Alpha
        {
            set { alpha = value; }
            get { return alpha; }
        }

        float specularPower = 10;
        public float SpecularPower
        {
            set { specularPower = value; }
            get { return specularPower; }
        }

        /// <summary>
        /// Added to position once per update call, so it is a distance per call, not per second.
        /// </summary>
        Vector3 velocity;
        float lifetime;
        float age;



        public particle(Model model ,Vector3 position ,Vector3 velocity, Vector3 emissive ,float lifetime)
        {
            this.model = model;
            this.emissive = emissive;
            scale = new Vector3(1,1,1);

            this.lifetime = lifetime;
            this.position = position;
            position_origin = position;
            this.velocity = velocity;
        }

        public void Draw(Camera camera)
        {
            // Scale is applied first, then the billboard matrix places the model at position and
            // turns it to face the camera position.
            Matrix world = Matrix.CreateScale(scale) *
                Matrix.CreateBillboard(position, camera.Position, Vector3.Up, Vector3.Forward);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Every mesh effect must be a BasicEffect; any other type makes this cast
                    // throw InvalidCastException.
                    BasicEffect basicEffect = (BasicEffect)effect;

                    basicEffect.World = world;
                    basicEffect.View = camera.View;
                    basicEffect.Projection = camera.Projection;
                    // Fades linearly with age: with lifetime 2 and age 0.5 this is 1 - 0.25 =
                    // 0.75, and it reaches 0 when age equals lifetime.
                    basicEffect.Alpha = 1 - age / lifetime;
                    basicEffect.EmissiveColor = emissive;
                }
            }

            // Meshes are drawn only after every effect has its parameters set.
            foreach (ModelMesh mesh in model.Meshes)
                mesh.Draw();
        }

        public Vector3 Verocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        public float Lifetime
        {
            // Setting a new lifetime also restarts age at 0, so the particle begins a fresh, fully
            // opaque life.
            set { age = 0; lifetime = value; }
            get { return lifetime; }
        }
        public float Age
        {
            get { return age; }
        }
        public void update()
        {
            // Age rises by 0.01 per call, so with lifetime 1 the particle needs about 100 calls to
            // pass it, because isdead wants age strictly greater than lifetime.
            age += 0.01f;
            position += velocity;
        }

        public bool isdead
        {
            get
            {
                if (age > lifetime)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public void regenelate()
        {
            // Velocity and lifetime are kept, so a restarted particle follows the same path again.
            Position = position_origin;
            age = 0;
        }
    }
}
