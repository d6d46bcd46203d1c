/*
 * Builds an MGFX effect XNB from a manifest entry. The entry's params, techniques and transforms
 * are parsed, and the body is written to memory section by section: constant buffers, shaders,
 * parameters, then techniques. That body is then wrapped with a header, a key hashed from it and a
 * trailer. Each technique gets its own vertex shader and constant buffer, indexed by the
 * technique's position, while one pixel shader placed last is shared by every pass. Parameter
 * indices written into buffers and samplers refer to the params order, so that order must hold
 * through every section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGen
{
    /// <summary>
    /// MGFX version 10 effects for OpenGL: every named parameter, technique and pass, and a trivial
    /// GLSL shader pair that draws the geometry.
    /// </summary>
    public static class Effects
    {
        /// <summary>
        /// One entry of the parameter table, with Class and Type codes assigned by Parse; for
        /// example, float4x4 is Class 2, Type 3.
        /// </summary>
        class Parameter
        {
            public string Name;
            public byte Class, Type, Rows, Columns;
        }

        /// <summary>
        /// {0} is filled with mediump for the pixel shader and highp for the vertex shaders; the
        /// block only applies under GL_ES.
        /// </summary>
        const string Precision = "#ifdef GL_ES\nprecision {0} float;\nprecision mediump int;\n#endif\n";

        public static void Write(Entry entry)
        {
            List<Parameter> parameters = entry.List("params").Select(Parse).ToList();
            // Each technique is NAME:PASS with passes joined by '+'; an entry with no techniques
            // gets one technique with one pass.
            string[] techniques = entry.List("techniques").DefaultIfEmpty("Technique1:Pass1").ToArray();
            // Each transform is TECHNIQUE:MATRIX+MATRIX; two entries for the same technique make
            // ToDictionary throw.
            Dictionary<string, string> transforms = entry.List("transforms").ToDictionary(t => t.Split(':')[0], t => t.Split(':')[1]);

            // The pixel shader samples the first 2D texture on unit 0, else draws white.
            int texture = parameters.FindIndex(p => p.Type == 7);
            // Type 7 is what Parse gives texture2D. vFrontColor is always 1.0 from the vertex
            // shaders, so the sampled colour passes through unchanged.
            string pixel = string.Format(Precision, "mediump") + "varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" + (texture >= 0
                ? "uniform sampler2D ps_s0;\nvoid main()\n{\n\tgl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n}\n"
                : "void main()\n{\n\tgl_FragColor = vFrontColor;\n}\n");

            BinaryWriter body = new BinaryWriter(new MemoryStream());

            // One vertex shader and one constant buffer per technique, holding the transforms it
            // applies in order (default: picked from the parameters by name).
            List<int[]> techniqueTransforms = techniques.Select(t => transforms.TryGetValue(t.Split(':')[0], out string names)
                ? names.Split('+').Select(n => Index(parameters, n)).ToArray() : DefaultTransforms(parameters)).ToList();
            // Constant buffers: a count, then per buffer its name, byte size and members as
            // parameter index plus byte offset. A float4x4 takes 64 bytes, so two transforms give
            // 128 bytes with offsets 0 and 64, and none gives the 16-byte minimum.
            body.Write(techniques.Length);
            foreach (int[] matrices in techniqueTransforms)
            {
                body.Write("vs_uniforms_vec4");
                body.Write((short)Math.Max(16, 64 * matrices.Length));
                body.Write(matrices.Length);
                for (int i = 0; i < matrices.Length; i++)
                {
                    body.Write(matrices[i]);
                    body.Write((ushort)(64 * i));
                }
            }

            // Shaders: vertex shaders 0 to n-1 for the n techniques, then the pixel shader at
            // index n.
            body.Write(techniques.Length + 1);
            for (int t = 0; t < techniques.Length; t++)
            {
                StringBuilder vertex = new StringBuilder(string.Format(Precision, "highp"));
                // Four vec4 rows per matrix, so two transforms give vs_uniforms_vec4[8]. With
                // none, the array keeps one element and the position passes through untransformed.
                vertex.Append("uniform vec4 vs_uniforms_vec4[" + Math.Max(1, 4 * techniqueTransforms[t].Length) + "];\nuniform vec4 posFixup;\n");
                vertex.Append("attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n");
                vertex.Append("void main()\n{\n\tvec4 p = vs_v0;\n");
                // Each transform dots the position with its matrix's four consecutive vec4s, so
                // the matrices apply in list order, for example world, then view, then projection.
                for (int i = 0; i < techniqueTransforms[t].Length; i++)
                    vertex.Append("\tp = vec4(" + string.Join(", ", Enumerable.Range(4 * i, 4).Select(r => "dot(p, vs_uniforms_vec4[" + r + "])")) + ");\n");
                vertex.Append("\tgl_Position = p;\n\tvFrontColor = vec4(1.0);\n\tvTexCoord0 = vs_v1;\n");
                // y is scaled by posFixup.y, and xy is shifted by posFixup.zw times w. z becomes
                // z*2-w, so z=0 maps to -w and z=w stays w.
                vertex.Append("\tgl_Position.y = gl_Position.y * posFixup.y;\n\tgl_Position.xy += posFixup.zw * gl_Position.w;\n");
                vertex.Append("\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");
                WriteShader(body, true, vertex.ToString(), -1);
                // After the shader come one constant buffer (the technique's own, index t) and two
                // attributes. Each attribute has a name, a usage code (the codes Models gives p
                // and t), index 0 and location 0.
                body.Write((byte)1);
                body.Write((byte)t);
                body.Write((byte)2);
                foreach ((string name, byte usage) in new[] { ("vs_v0", (byte)0), ("vs_v1", (byte)2) })
                {
                    body.Write(name);
                    body.Write(usage);
                    body.Write((byte)0);
                    body.Write((short)0);
                }
            }
            WriteShader(body, false, pixel, texture);
            // The pixel shader has no constant buffer and no attributes.
            body.Write((byte)0);
            body.Write((byte)0);

            body.Write(parameters.Count);
            foreach (Parameter parameter in parameters)
                WriteParameter(body, parameter);

            body.Write(techniques.Length);
            for (int t = 0; t < techniques.Length; t++)
            {
                string[] parts = techniques[t].Split(':');
                body.Write(parts[0]);
                // A zero annotation count follows every technique and pass name.
                body.Write(0);
                string[] passes = parts[1].Split('+');
                body.Write(passes.Length);
                foreach (string pass in passes)
                {
                    body.Write(pass);
                    body.Write(0);
                    // Each pass binds vertex shader t and the shared pixel shader, whose index
                    // equals the technique count; the three false values leave blend,
                    // depth-stencil and rasterizer state unset.
                    body.Write(t);
                    body.Write(techniques.Length);
                    body.Write(false); body.Write(false); body.Write(false);
                }
            }

            // The key is a hash of the body: MonoGame caches parsed effects by key.
            byte[] bytes = ((MemoryStream)body.BaseStream).ToArray();
            // Each byte is xored into the key, which is then multiplied with uint wrap-around, so
            // the key depends on every byte of the body.
            uint key = 2166136261;
            foreach (byte b in bytes) key = (key ^ b) * 16777619;
            Xnb xnb = new Xnb();
            xnb.Begin(0, "EffectReader");
            xnb.Obj(1);
            // This length covers everything after it: 4 bytes of MGFX, the version byte, the zero
            // byte, the 4-byte key, the body and the closing 4 bytes, so body length plus 14.
            xnb.Write(bytes.Length + 14);
            xnb.Write(Encoding.ASCII.GetBytes("MGFX"));
            xnb.Write((byte)10);
            xnb.Write((byte)0);
            xnb.Write(key);
            xnb.Write(bytes);
            xnb.Write(Encoding.ASCII.GetBytes("MGFX"));
            xnb.Save(Program.OutputPath(entry.Name, ".xnb"));
        }

        /// <summary>
        /// Writes the stage flag, the GLSL length and ASCII text, then the sampler count, which is
        /// 1 only when a texture parameter index is given. The one sampler is three zero bytes and
        /// a false, then its name ps_s0 and the index of the texture parameter it reads.
        /// </summary>
        static void WriteShader(BinaryWriter writer, bool isVertex, string glsl, int texture)
        {
            writer.Write(isVertex);
            writer.Write(glsl.Length);
            writer.Write(Encoding.ASCII.GetBytes(glsl));
            writer.Write((byte)(texture >= 0 ? 1 : 0));
            if (texture < 0) return;
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write(false);
            writer.Write("ps_s0");
            writer.Write((byte)texture);
        }

        /// <summary>
        /// Writes class, type, name, an empty semantic, zero annotations, rows, columns, then zero
        /// elements and zero struct members. Only bool (type 1) and float (type 3) get default
        /// data: rows times columns floats, 1 on a square diagonal. A float4x4 gets 1 at 0, 5, 10
        /// and 15, a float or bool gets 1, and a float2 gets two zeros.
        /// </summary>
        static void WriteParameter(BinaryWriter writer, Parameter p)
        {
            writer.Write(p.Class);
            writer.Write(p.Type);
            writer.Write(p.Name);
            writer.Write("");
            writer.Write(0);
            writer.Write(p.Rows);
            writer.Write(p.Columns);
            writer.Write(0);
            writer.Write(0);
            if (p.Type == 1 || p.Type == 3)
                for (int i = 0; i < p.Rows * p.Columns; i++)
                    writer.Write(p.Rows == p.Columns && i % (p.Columns + 1) == 0 ? 1f : 0f);
        }

        /// <summary>NAME:TYPE with TYPE bool, float, float2, float4, float4x4 or a texture kind.</summary>
        static Parameter Parse(string text)
        {
            // Text with no ':' makes parts[1] throw IndexOutOfRangeException; an unknown type
            // throws FormatException below.
            string[] parts = text.Split(':');
            Parameter p = new Parameter { Name = parts[0] };
            (p.Class, p.Type, p.Rows, p.Columns) = parts[1] switch
            {
                "bool" => ((byte)0, (byte)1, (byte)1, (byte)1),
                "float" => ((byte)0, (byte)3, (byte)1, (byte)1),
                "float2" => ((byte)1, (byte)3, (byte)1, (byte)2),
                "float4" => ((byte)1, (byte)3, (byte)1, (byte)4),
                "float4x4" => ((byte)2, (byte)3, (byte)4, (byte)4),
                "texture2D" => ((byte)3, (byte)7, (byte)0, (byte)0),
                "texture3D" => ((byte)3, (byte)8, (byte)0, (byte)0),
                "textureCube" => ((byte)3, (byte)9, (byte)0, (byte)0),
                _ => throw new FormatException("unknown parameter type '" + parts[1] + "'"),
            };
            return p;
        }

        /// <summary>
        /// Named transforms must match a float4x4 parameter exactly, case included, or the build
        /// stops.
        /// </summary>
        static int Index(List<Parameter> parameters, string name)
        {
            int index = parameters.FindIndex(p => p.Name == name && p.Class == 2);
            if (index < 0) throw new FormatException("no float4x4 parameter '" + name + "'");
            return index;
        }

        /// <summary>
        /// The transforms by name, ignoring case and an x or mat prefix: a world-view-projection
        /// alone, else world, then view-projection or view and projection.
        /// </summary>
        static int[] DefaultTransforms(List<Parameter> parameters)
        {
            // Lowercases the name and strips a leading mat in any case, or else a leading
            // lowercase x, before comparing, so matWorld and xWorld both match world. Only the
            // first matching float4x4 counts.
            Func<string[], int> find = roles => parameters.FindIndex(p => p.Class == 2 &&
                roles.Contains(p.Name.ToLowerInvariant().StartsWith("mat") ? p.Name.Substring(3).ToLowerInvariant()
                    : p.Name.StartsWith("x") ? p.Name.Substring(1).ToLowerInvariant() : p.Name.ToLowerInvariant()));
            int wvp = find(new[] { "wvp" });
            if (wvp >= 0) return new[] { wvp };
            int viewProjection = find(new[] { "vp", "viewproj" });
            int[] order = viewProjection >= 0
                ? new[] { find(new[] { "world" }), viewProjection }
                : new[] { find(new[] { "world" }), find(new[] { "view" }), find(new[] { "proj", "projection" }) };
            // Roles with no parameter are dropped, so world plus vp alone gives two transforms and
            // no match at all gives none.
            return order.Where(i => i >= 0).ToArray();
        }
    }
}
