/*
 * Builds XNB content files for solid-colour 2D, cube and volume textures with one level each. Each
 * writer opens an Xnb with one reader name, writes format 0, the dimensions, level count 1 and a
 * length-prefixed pixel block, then saves under the entry's name with the .xnb extension.
 */
using System.IO;

namespace ContentGen
{
    /// <summary>Plain-colour textures in Color format with one level.</summary>
    public static class Textures
    {
        public static void Write2D(Entry entry)
        {
            Xnb xnb = new Xnb();
            xnb.Begin(0, "Texture2DReader");
            xnb.Obj(1);
            // Width and height are entry ints 0 and 1, and the Xnb is handed over as the
            // BinaryWriter the payload writer takes.
            WritePayload2D(xnb, entry.Int(0), entry.Int(1), Fill(entry.Int(0) * entry.Int(1), entry.Color()));
            xnb.Save(Program.OutputPath(entry.Name, ".xnb"));
        }

        public static void WriteCube(Entry entry)
        {
            int size = entry.Int(0);
            Xnb xnb = new Xnb();
            xnb.Begin(0, "TextureCubeReader");
            xnb.Obj(1);
            xnb.Write(0);
            xnb.Write(size);
            xnb.Write(1);
            // One face buffer is reused for all six faces, so size 4 gives 16 pixels and 64 bytes
            // per face.
            byte[] face = Fill(size * size, entry.Color());
            for (int i = 0; i < 6; i++)
            {
                xnb.Write(face.Length);
                xnb.Write(face);
            }
            xnb.Save(Program.OutputPath(entry.Name, ".xnb"));
        }

        public static void Write3D(Entry entry)
        {
            Xnb xnb = new Xnb();
            xnb.Begin(0, "Texture3DReader");
            xnb.Obj(1);
            xnb.Write(0);
            xnb.Write(entry.Int(0));
            xnb.Write(entry.Int(1));
            xnb.Write(entry.Int(2));
            xnb.Write(1);
            // Depth is entry int 2, so a 2x2x2 volume gives 8 pixels and 32 bytes.
            byte[] pixels = Fill(entry.Int(0) * entry.Int(1) * entry.Int(2), entry.Color());
            xnb.Write(pixels.Length);
            xnb.Write(pixels);
            xnb.Save(Program.OutputPath(entry.Name, ".xnb"));
        }

        /// <summary>Texture2DReader payload: Color format, one level of RGBA bytes.</summary>
        public static void WritePayload2D(BinaryWriter writer, int width, int height, byte[] rgba)
        {
            writer.Write(0);
            writer.Write(width);
            writer.Write(height);
            writer.Write(1);
            writer.Write(rgba.Length);
            writer.Write(rgba);
        }

        static byte[] Fill(int pixels, byte[] color)
        {
            // Repeats the first four colour bytes across every pixel, byte i taking color[i % 4],
            // so 3 pixels give 12 bytes.
            byte[] data = new byte[pixels * 4];
            for (int i = 0; i < data.Length; i++)
                data[i] = color[i % 4];
            return data;
        }
    }
}
