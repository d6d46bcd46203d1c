using Microsoft.Xna.Framework;

namespace Innovation
{
    /// <summary>
    /// Holds the matrices the game computes each frame (Game1.UpdateViewMatrix). The second set
    /// (Position2, View2, Projection2) is the gunner's view for the inset window.
    /// </summary>
    public class Camera
    {
        public Vector3 Position = Vector3.Zero;
        public Vector3 Target = Vector3.Forward;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
        public Matrix ViewProj = Matrix.Identity;
        public Matrix Rotation = Matrix.Identity;
        public Vector3 Position2 = Vector3.Zero;
        public Matrix View2 = Matrix.Identity;
        public Matrix Projection2 = Matrix.Identity;

        /// <summary>
        /// The camera's world matrix, e.g. for reflections.
        /// </summary>
        public Matrix ViewInverse
        {
            get { return Matrix.Invert(View); }
        }
    }

    /// <summary>
    /// The first-person camera the game registers under typeof(Camera); the game steers it.
    /// </summary>
    public class FPSCamera : Camera
    {
    }
}
