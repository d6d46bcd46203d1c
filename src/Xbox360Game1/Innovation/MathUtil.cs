using Microsoft.Xna.Framework;

namespace Innovation
{
    public static class MathUtil
    {
        /// <summary>
        /// Turns Euler angles in radians (X pitch, Y yaw, Z roll) into a rotation matrix.
        /// </summary>
        public static Matrix Vector3ToMatrix(Vector3 rotation)
        {
            return Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
        }
    }
}
