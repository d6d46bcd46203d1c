// Placeholder content generator. The games' art, fonts, sounds and shaders are missing, so the build
// writes a blank stand-in for every asset the code loads, in the XNB/XACT formats that
// MonoGame 3.8.3 DesktopGL reads, from one manifest per game.
//
// Usage: dotnet ContentGen.dll MANIFEST OUTDIR
//
// Manifest format: one entry per line; '#' starts a comment line; blank lines are skipped.
// Words are split on spaces; "double quotes" keep spaces inside one word. Each line is
//   KIND NAME [key=value ...]
// NAME is the asset name exactly as the code loads it (case-sensitive), relative to OUTDIR, '/' or '\'
// between folders, without ".xnb". Lists are comma-separated. Colours are R,G,B,A bytes.
//
//   texture NAME W H [color=R,G,B,A]        Texture2D, Color format, 1 level, one plain colour
//                                           (default 255,255,255,255).
//   cube NAME SIZE [color=R,G,B,A]          TextureCube, Color, 1 level, all six faces one colour.
//   volume NAME W H D [color=R,G,B,A]       Texture3D, Color, 1 level.
//   font NAME SIZE [chars=TEXT] [ascii] [scan=FILE,FILE...] [pad=N]
//                                           SpriteFont of SIZE pixels. Characters: those of TEXT, plus
//                                           printable ASCII 32..126 with "ascii", plus every character
//                                           inside the string and char literals of the scanned C# files
//                                           (paths relative to the manifest's folder; the file name may
//                                           hold wildcards, e.g. scan=*.cs); '?' is the DefaultCharacter.
//                                           Glyphs come from IPAex Gothic (Debian package
//                                           fonts-ipaexfont-gothic; without it the generator stops).
//                                           pad=N widens every glyph's advance by N pixels.
//   model NAME [size=X,Y,Z] [layout=pn] [bones=B,...] [meshes=M,...] [effect=PATH]
//                                           Model of one box per mesh, X*Y*Z units, centred at the
//                                           origin (a Y of 0 makes a flat quad in the XZ plane facing
//                                           +Y; default size 1,1,1). layout letters in vertex order:
//                                           p Position, n Normal, t TextureCoordinate, g Tangent,
//                                           b Binormal (default pn). bones: in order; bone 0 is the root
//                                           (default one bone "Root"), the others hang under it. Each
//                                           mesh sits on the bone of its own name, added under the root
//                                           when not listed. Default meshes: one mesh "Mesh". All bone
//                                           transforms are identity. effect: none means BasicEffect;
//                                           else an Effect asset path relative to the model's folder
//                                           (e.g. ../Effects/Water), used as the material of every mesh.
//   effect NAME [params=NAME:TYPE,...] [techniques=T:P+P,...] [transforms=T:M+M,...]
//                                           MGFX (OpenGL, GLSL) effect. TYPE: bool float float2 float4
//                                           float4x4 texture2D texture3D textureCube. techniques: each
//                                           technique with its passes joined by '+' (default
//                                           Technique1:Pass1); the first is the current one. Each
//                                           technique's vertex shader transforms Position 0 by the
//                                           float4x4 parameters M, in order, named for it in
//                                           transforms=; by default, picked by name (ignoring case and
//                                           an "x" or "mat" prefix): wvp alone, else World then
//                                           ViewProj (or vp), else World, View, Projection (or Proj),
//                                           those present. The pixel shader samples the first
//                                           texture2D parameter with TextureCoordinate 0, else draws
//                                           white.
//   song NAME [ms=1000]                     Song: NAME.xnb plus a silent Ogg Vorbis file NAME.ogg.
//   xact XGS XWB XSB cues=NAME,... [loop=NAME,...] [variables=NAME,...]
//                                           XACT engine, in-memory wave bank and sound bank, as file
//                                           paths relative to OUTDIR WITH their extension. Every cue
//                                           plays 0.1 s of silence, once, or for ever if in loop=.
//                                           Categories Global and Default; variables: per-cue public
//                                           variables (besides XACT's Distance, OrientationAngle...).
//
// Example:
//   texture Textures\grass 64 64 color=0,128,0,255
//   font Messagetable 20 ascii scan=*.cs
//   model Models/tank size=2,1,3 layout=pnt bones=Root,Body,Turret meshes=Body,Turret effect=../Effects/Tank
//   xact audio.xgs "Wave Bank.xwb" "Sound Bank.xsb" cues=select,beep loop=bgm

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGen
{
    public static class Program
    {
        static string outDir;
        static string manifestDir;

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentGen MANIFEST OUTDIR");
                return 2;
            }
            manifestDir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            outDir = args[1];
            int lineNumber = 0;
            foreach (string line in File.ReadAllLines(args[0]))
            {
                lineNumber++;
                List<string> words = Split(line);
                if (words.Count == 0 || words[0].StartsWith("#"))
                    continue;
                try
                {
                    Entry entry = new Entry(words);
                    switch (entry.Kind)
                    {
                        case "texture": Textures.Write2D(entry); break;
                        case "cube": Textures.WriteCube(entry); break;
                        case "volume": Textures.Write3D(entry); break;
                        case "font": Fonts.Write(entry); break;
                        case "model": Models.Write(entry); break;
                        case "effect": Effects.Write(entry); break;
                        case "song": Sounds.WriteSong(entry); break;
                        case "xact": Xact.Write(entry); break;
                        default: throw new FormatException("unknown kind '" + entry.Kind + "'");
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(args[0] + "(" + lineNumber + "): error: " + e.Message);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>Splits a manifest line on spaces; double quotes keep spaces in one word.</summary>
        static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; word ??= new StringBuilder(); }
                else if (char.IsWhiteSpace(c) && !quoted) { if (word != null) words.Add(word.ToString()); word = null; }
                else (word ??= new StringBuilder()).Append(c);
            }
            if (word != null) words.Add(word.ToString());
            return words;
        }

        /// <summary>The file an asset or XACT file is written to, with its folders made.</summary>
        public static string OutputPath(string name, string extension)
        {
            string path = Path.Combine(outDir, name.Replace('\\', '/') + extension);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>A path named in the manifest, relative to the manifest's folder.</summary>
        public static string ManifestPath(string path)
        {
            return Path.Combine(manifestDir, path.Replace('\\', '/'));
        }
    }

    /// <summary>One manifest line: KIND NAME, positional words, key=value options and flags.</summary>
    public class Entry
    {
        public string Kind;
        public string Name;
        public List<string> Args = new List<string>();
        Dictionary<string, string> options = new Dictionary<string, string>();

        public Entry(List<string> words)
        {
            Kind = words[0];
            if (words.Count < 2)
                throw new FormatException("missing name");
            Name = words[1];
            foreach (string word in words.Skip(2))
            {
                int eq = word.IndexOf('=');
                if (eq > 0) options[word.Substring(0, eq)] = word.Substring(eq + 1);
                else if (char.IsDigit(word[0]) || Kind == "xact") Args.Add(word);
                else options[word] = null;
            }
        }

        public bool Has(string key) { return options.ContainsKey(key); }

        public string Get(string key, string fallback)
        {
            return options.TryGetValue(key, out string value) && value != null ? value : fallback;
        }

        public string[] List(string key)
        {
            string value = Get(key, "");
            return value.Length == 0 ? new string[0] : value.Split(',');
        }

        public int Int(int index)
        {
            if (index >= Args.Count)
                throw new FormatException(Kind + " " + Name + ": missing size");
            return int.Parse(Args[index]);
        }

        public float[] Floats(string key, string fallback)
        {
            return Get(key, fallback).Split(',').Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        public byte[] Color()
        {
            return Get("color", "255,255,255,255").Split(',').Select(byte.Parse).ToArray();
        }
    }

    /// <summary>Writes XNB files: header, reader list, primary asset and shared resources.</summary>
    public class Xnb : BinaryWriter
    {
        public const string Ns = "Microsoft.Xna.Framework.Content.";

        public Xnb() : base(new MemoryStream(), new UTF8Encoding(false)) { }

        /// <summary>Writes the reader list and shared-resource count; the primary object follows.</summary>
        public void Begin(int sharedResources, params string[] readers)
        {
            Write7BitEncodedInt(readers.Length);
            foreach (string reader in readers)
            {
                Write(Ns + reader);
                Write(0);
            }
            Write7BitEncodedInt(sharedResources);
        }

        /// <summary>An object: its 1-based reader index, the payload follows.</summary>
        public void Obj(int readerIndex) { Write7BitEncodedInt(readerIndex); }

        public void Save(string path)
        {
            byte[] body = ((MemoryStream)BaseStream).ToArray();
            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                file.Write(Encoding.ASCII.GetBytes("XNBd"));
                file.Write((byte)5);
                file.Write((byte)0);
                file.Write(10 + body.Length);
                file.Write(body);
            }
        }
    }
}
