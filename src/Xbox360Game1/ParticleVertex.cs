using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Xbox360Game1
{
    /// <summary>
    /// Custom vertex structure for drawing point sprite particles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ParticleVertex
    {
        public Short2 Corner;               // Offset from the particle center, in screen space.
        public Vector3 Position;            // World space center of the particle.
        public Vector3 Velocity;            // World space velocity of the particle, for predicting future positions.
        public Color Random;                // Per-particle random value, stored in unsigned byte elements.
        public float Time;                  // Particle age in seconds.

        /// <summary>
        /// 36 bytes: Short2 4, Vector3 12, Vector3 12, Color 4, float 4. The offsets below work out
        /// to 0, 4, 16, 28 and 32, matching the sequential field order, so a change to any field
        /// must change both.
        /// </summary>
        public const int SizeInBytes = 9 * 4;

        // Describe the layout of this vertex structure.
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(SizeInBytes - 32, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(SizeInBytes - 20, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(SizeInBytes - 8, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(SizeInBytes - 4, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
        );
    }
}
