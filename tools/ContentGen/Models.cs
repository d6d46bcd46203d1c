/*
 * Writes a model XNB around one shared box or quad. Bones come from the entry (default Root) plus
 * one per mesh not already named, all hanging directly under bone 0. Every mesh draws the same
 * vertex and index buffers with its own material. Shared resources are 1 for the vertex buffer, 2
 * for the index buffer and 3 onward for the materials, matching the 2 + meshes count given to
 * Begin and the references each part writes. The layout string picks which of each vertex's 14
 * floats are stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ContentGen
{
    /// <summary>Models of one box (or flat quad) per mesh, with BasicEffect or a named effect.</summary>
    public static class Models
    {
        // VertexElementFormat and VertexElementUsage of each layout letter, and its size.
        static readonly Dictionary<char, (int format, int usage, int size)> Elements = new Dictionary<char, (int, int, int)>
        {
            // Sizes are in bytes: 12 for three floats, 8 for two.
            ['p'] = (2, 0, 12), ['n'] = (2, 3, 12), ['t'] = (1, 2, 8),
            ['g'] = (2, 5, 12), ['b'] = (2, 4, 12),
        };

        public static void Write(Entry entry)
        {
            float[] size = entry.Floats("size", "1,1,1");
            string layout = entry.Get("layout", "pn");
            string effect = entry.Get("effect", "");
            List<string> boneNames = entry.List("bones").DefaultIfEmpty("Root").ToList();
            string[] meshes = entry.List("meshes").DefaultIfEmpty("Mesh").ToArray();
            // Each mesh needs a bone with its name, looked up later with IndexOf; a name already
            // in bones is reused rather than added twice.
            boneNames.AddRange(meshes.Where(m => !boneNames.Contains(m)));
            // Bone 0 is the root; every other bone hangs under it.
            int[] parents = boneNames.Select((b, i) => i == 0 ? -1 : 0).ToArray();

            Xnb xnb = new Xnb();
            if (effect.Length == 0)
                xnb.Begin(2 + meshes.Length, "ModelReader", "StringReader", "VertexBufferReader",
                    "VertexDeclarationReader", "IndexBufferReader", "BasicEffectReader");
            else
                xnb.Begin(2 + meshes.Length, "ModelReader", "StringReader", "VertexBufferReader",
                    "VertexDeclarationReader", "IndexBufferReader", "EffectMaterialReader",
                    "DictionaryReader`2[[System.String, mscorlib],[System.Object, mscorlib]]");
            xnb.Obj(1);

            // Bones: names with identity transforms, then the hierarchy (references are index + 1).
            xnb.Write((uint)boneNames.Count);
            foreach (string name in boneNames)
            {
                xnb.Obj(2);
                xnb.Write(name);
                // Ones at indices 0, 5, 10 and 15 fill the 4x4 diagonal, giving an identity
                // transform.
                for (int i = 0; i < 16; i++) xnb.Write(i % 5 == 0 ? 1f : 0f);
            }
            for (int i = 0; i < boneNames.Count; i++)
            {
                // The root's parent -1 becomes reference 0, meaning no bone; only bone 0 ever has
                // children.
                BoneRef(xnb, boneNames.Count, parents[i] + 1);
                int[] children = Enumerable.Range(0, parents.Length).Where(c => parents[c] == i).ToArray();
                xnb.Write((uint)children.Length);
                foreach (int child in children) BoneRef(xnb, boneNames.Count, child + 1);
            }

            // Every mesh is one part drawing the whole shared box, with its own material.
            List<float[]> vertices = Box(size[0] / 2, size[1] / 2, size[2] / 2);
            xnb.Write(meshes.Length);
            for (int m = 0; m < meshes.Length; m++)
            {
                xnb.Obj(2);
                xnb.Write(meshes[m]);
                // The mesh's parent bone is the one named after it.
                BoneRef(xnb, boneNames.Count, boneNames.IndexOf(meshes[m]) + 1);
                xnb.Write(0f); xnb.Write(0f); xnb.Write(0f);
                // Bounding sphere at the origin with radius half the box diagonal: size 1,1,1
                // gives sqrt(0.75), about 0.866.
                xnb.Write((float)Math.Sqrt(size.Sum(s => s * s / 4)));
                xnb.Obj(0);
                // One part: vertex offset 0, all vertices, start index 0, and one triangle per two
                // vertices, since each four-vertex face makes two triangles; a box's 24 vertices
                // give 12.
                xnb.Write(1);
                xnb.Write(0);
                xnb.Write(vertices.Count);
                xnb.Write(0);
                xnb.Write(vertices.Count / 2);
                xnb.Obj(0);
                // The part's vertex buffer, index buffer and own material, as shared resource
                // numbers.
                xnb.Write7BitEncodedInt(1);
                xnb.Write7BitEncodedInt(2);
                xnb.Write7BitEncodedInt(3 + m);
            }
            // Bone 0 is written as the model's root.
            BoneRef(xnb, boneNames.Count, 1);
            xnb.Obj(0);

            // Shared resource 1: the vertex buffer with its declaration.
            xnb.Obj(3);
            // The stride is the sum of element sizes: pnt gives 12 + 12 + 8 = 32, with offsets 0,
            // 12 and 24. A letter outside the table throws KeyNotFoundException.
            xnb.Write(layout.Sum(c => Elements[c].size));
            xnb.Write(layout.Length);
            int offset = 0;
            foreach (char c in layout)
            {
                xnb.Write(offset);
                xnb.Write(Elements[c].format);
                xnb.Write(Elements[c].usage);
                // Every element uses usage index 0.
                xnb.Write(0);
                offset += Elements[c].size;
            }
            xnb.Write((uint)vertices.Count);
            foreach (float[] vertex in vertices)
                for (int i = 0; i < layout.Length; i++)
                {
                    int count = Elements[layout[i]].size / 4;
                    // Start of each element inside Box's 14-float vertex: position 0, normal 3,
                    // texcoord 6, tangent 8, binormal 11.
                    int start = "pntgb".IndexOf(layout[i]) switch { 0 => 0, 1 => 3, 2 => 6, 3 => 8, _ => 11 };
                    for (int v = start; v < start + count; v++) xnb.Write(vertex[v]);
                }

            // Shared resource 2: 16-bit indices, two clockwise triangles per face of four vertices.
            xnb.Obj(5);
            xnb.Write(true);
            // Byte count of the indices: 6 indices of 2 bytes per face, so 24 vertices give 72.
            xnb.Write(vertices.Count / 4 * 12);
            for (int f = 0; f < vertices.Count; f += 4)
                foreach (int i in new[] { 0, 1, 2, 0, 2, 3 }) xnb.Write((ushort)(f + i));

            // Shared resources 3...: one material per mesh.
            for (int m = 0; m < meshes.Length; m++)
            {
                xnb.Obj(6);
                if (effect.Length == 0)
                {
                    xnb.Write("");
                    // No texture name, then white diffuse, zero emissive and specular, specular
                    // power 16 and alpha 1, with vertex colour off.
                    foreach (float v in new[] { 1f, 1, 1, 0, 0, 0, 0, 0, 0, 16, 1 }) xnb.Write(v);
                    xnb.Write(false);
                }
                else
                {
                    // The effect path is stored with forward slashes, followed by an empty
                    // parameter dictionary.
                    xnb.Write(effect.Replace('\\', '/'));
                    xnb.Obj(7);
                    xnb.Write(0);
                }
            }
            xnb.Save(Program.OutputPath(entry.Name, ".xnb"));
        }

        static void BoneRef(BinaryWriter writer, int boneCount, int reference)
        {
            // References are bytes while the bone count is under 255 and uint otherwise, so every
            // reference in one model uses the same width.
            if (boneCount < 255) writer.Write((byte)reference);
            else writer.Write((uint)reference);
        }

        /// <summary>
        /// Four vertices per face (position, normal, texcoord, tangent, binormal), each face's corners
        /// clockwise seen from outside. A zero Y extent gives a two-sided quad in the XZ plane.
        /// </summary>
        static List<float[]> Box(float hx, float hy, float hz)
        {
            // Each face lists its normal, then its u axis, then its v axis; the flat case keeps
            // only the up and down faces.
            float[][] faces = hy == 0
                ? new[] { new float[] { 0, 1, 0, 1, 0, 0, 0, 0, -1 }, new float[] { 0, -1, 0, 1, 0, 0, 0, 0, 1 } }
                : new[]
                {
                    new float[] { 1, 0, 0, 0, 0, -1, 0, 1, 0 }, new float[] { -1, 0, 0, 0, 0, 1, 0, 1, 0 },
                    new float[] { 0, 1, 0, 1, 0, 0, 0, 0, -1 }, new float[] { 0, -1, 0, 1, 0, 0, 0, 0, 1 },
                    new float[] { 0, 0, 1, 1, 0, 0, 0, 1, 0 }, new float[] { 0, 0, -1, -1, 0, 0, 0, 1, 0 },
                };
            float[] half = { hx, hy, hz };
            List<float[]> vertices = new List<float[]>();
            foreach (float[] f in faces)
                foreach ((float su, float sv) in new[] { (-1f, 1f), (1f, 1f), (1f, -1f), (-1f, -1f) })
                {
                    float[] v = new float[14];
                    for (int a = 0; a < 3; a++)
                    {
                        // A corner is (normal + su*u + sv*v), scaled per axis by the half extent.
                        // For the +X face with half extents 0.5, the first corner is (0.5, 0.5,
                        // 0.5). With hy zero, both quad faces get y = 0 and overlap, facing
                        // opposite ways.
                        v[a] = (f[a] + su * f[3 + a] + sv * f[6 + a]) * half[a];
                        v[3 + a] = f[a];
                        // The tangent is the face's u axis and the binormal its v axis.
                        v[8 + a] = f[3 + a];
                        v[11 + a] = f[6 + a];
                    }
                    // Texcoords map the first corner (su -1, sv 1) to 0,0 and the third (1, -1) to
                    // 1,1, the corner order the 0,1,2,0,2,3 index list relies on.
                    v[6] = (su + 1) / 2;
                    v[7] = (1 - sv) / 2;
                    vertices.Add(v);
                }
            return vertices;
        }
    }
}
