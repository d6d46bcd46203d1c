#region Using Statements
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Xbox360Game1
{
    /// <summary>
    /// Terrain vertex for Effects\BumpMapTerrain: position, normal, tiling texture coordinate
    /// (X and Y used) and the four layer weights sand, grass, rock and snow in TexWeights X to W.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexMultitextured : IVertexType
    {
        public Vector3 Position;            // POSITION0, offset 0
        public Vector3 Normal;              // NORMAL0, offset 12
        public Vector4 TextureCoordinate;   // TEXCOORD0, offset 24
        public Vector4 TexWeights;          // TEXCOORD1, offset 40

        public static int SizeInBytes = (3 + 3 + 4 + 4) * sizeof(float);

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(sizeof(float) * 6, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(sizeof(float) * 10, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1)
        );

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
