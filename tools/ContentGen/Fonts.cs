/*
 * Rasterises a character set into a SpriteFont XNB. Characters come from the entry, optional
 * printable ASCII, and string and char literals found in scanned source files. Each is measured
 * and drawn with StbTrueTypeSharp at the entry's pixel size and packed left to right into a
 * 1024-pixel-wide atlas. The sorted set's order fixes the index shared by glyph rectangles,
 * cropping rectangles, the character list and the kerning list, so all four are written in that
 * one order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbTrueTypeSharp;

namespace ContentGen
{
    /// <summary>SpriteFonts rasterised from IPAex Gothic.</summary>
    public static unsafe class Fonts
    {
        const string FontFile = "/usr/share/fonts/opentype/ipaexfont-gothic/ipaexg.ttf";
        const int AtlasWidth = 1024;

        public static void Write(Entry entry)
        {
            if (!File.Exists(FontFile))
                throw new FileNotFoundException(FontFile + " is missing: install the Debian package fonts-ipaexfont-gothic");
            StbTrueType.stbtt_fontinfo font = StbTrueType.CreateFont(File.ReadAllBytes(FontFile), 0);
            int size = entry.Int(0);
            float pad = float.Parse(entry.Get("pad", "0"));
            // '?' is always included because it is written as the default character at the end;
            // the SortedSet also drops duplicates.
            SortedSet<char> chars = new SortedSet<char>(entry.Get("chars", "") + "?");
            if (entry.Has("ascii"))
                for (char c = ' '; c <= '~'; c++) chars.Add(c);
            foreach (string scan in entry.List("scan"))
            {
                string path = Program.ManifestPath(scan);
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileName(path)))
                    chars.UnionWith(Literals(File.ReadAllText(file)));
            }
            // Controls below space and lone surrogate halves are removed, leaving only non-control
            // Basic Multilingual Plane characters.
            chars.RemoveWhere(c => c < ' ' || char.IsSurrogate(c));

            int ascent, descent, lineGap;
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(font, size);
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);
            // stbtt gives descent as a negative value, so ascent - descent + lineGap is the full
            // line height in font units, scaled and rounded up.
            int lineSpacing = (int)Math.Ceiling((ascent - descent + lineGap) * scale);
            ascent = (int)Math.Round(ascent * scale);

            // Glyph images are packed in rows into one atlas; white, coverage premultiplied.
            List<byte[]> images = new List<byte[]>();
            List<int[]> bounds = new List<int[]>(), cropping = new List<int[]>();
            int x = 0, y = 0, rowHeight = 0;
            foreach (char c in chars)
            {
                int x0 = 0, y0 = 0, x1 = 0, y1 = 0, advance, bearing;
                StbTrueType.stbtt_GetCodepointHMetrics(font, c, &advance, &bearing);
                advance = (int)Math.Round(advance * scale);
                StbTrueType.stbtt_GetCodepointBitmapBox(font, c, scale, scale, &x0, &y0, &x1, &y1);
                byte[] image = new byte[(x1 - x0) * (y1 - y0)];
                // Glyphs with an empty box, such as space, skip rasterising but still take an
                // image slot, rectangles and one pixel of atlas width.
                if (image.Length > 0)
                    fixed (byte* output = image)
                        StbTrueType.stbtt_MakeCodepointBitmap(font, output, x1 - x0, y1 - y0, x1 - x0, scale, scale, c);
                int w = x1 - x0, h = y1 - y0;
                // Wraps to a new row when the glyph would cross the atlas edge; rows and glyphs
                // are separated by one blank pixel.
                if (x + w > AtlasWidth) { x = 0; y += rowHeight + 1; rowHeight = 0; }
                images.Add(image);
                bounds.Add(new[] { x, y, w, h });
                // ascent + y0 is the image's offset from the line top, since y0 is negative above
                // the baseline; a scaled ascent of 16 with y0 of -14 starts the image 2 pixels
                // down.
                cropping.Add(new[] { x0, ascent + y0, advance, lineSpacing });
                x += w + 1;
                rowHeight = Math.Max(rowHeight, h);
            }

            // The atlas height covers the last row plus the one-pixel gap.
            int height = y + rowHeight + 1;
            byte[] atlas = new byte[AtlasWidth * height * 4];
            for (int i = 0; i < images.Count; i++)
            {
                int[] b = bounds[i];
                for (int j = 0; j < b[2] * b[3]; j++)
                {
                    // j walks the glyph image row by row: j / w is the row and j % w the column,
                    // both offset by the glyph's atlas position, at 4 bytes per pixel.
                    int p = ((b[1] + j / b[2]) * AtlasWidth + b[0] + j % b[2]) * 4;
                    atlas[p] = atlas[p + 1] = atlas[p + 2] = atlas[p + 3] = images[i][j];
                }
            }

            Xnb xnb = new Xnb();
            xnb.Begin(0, "SpriteFontReader", "Texture2DReader",
                "ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]", "RectangleReader",
                "ListReader`1[[System.Char, mscorlib]]", "CharReader",
                "ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]", "Vector3Reader");
            xnb.Obj(1);
            xnb.Obj(2);
            Textures.WritePayload2D(xnb, AtlasWidth, height, atlas);
            // Glyph rectangles first, then cropping rectangles, each as x, y, width and height.
            foreach (List<int[]> rectangles in new[] { bounds, cropping })
            {
                xnb.Obj(3);
                xnb.Write(rectangles.Count);
                foreach (int[] r in rectangles)
                    foreach (int v in r) xnb.Write(v);
            }
            xnb.Obj(5);
            xnb.Write(chars.Count);
            foreach (char c in chars) xnb.Write(c);
            xnb.Write(lineSpacing);
            // Line spacing, then zero extra spacing between characters.
            xnb.Write(0f);
            // The pen moves by the whole advance; the image offset is in the cropping rectangle.
            xnb.Obj(7);
            xnb.Write(cropping.Count);
            foreach (int[] r in cropping)
            {
                xnb.Write(0f);
                xnb.Write((float)r[2]);
                // The three floats per glyph are 0, the rounded advance and pad, so pad adds space
                // after every glyph.
                xnb.Write(pad);
            }
            // A default character follows: '?', which was added to the set above.
            xnb.Write(true);
            xnb.Write('?');
            xnb.Save(Program.OutputPath(entry.Name, ".xnb"));
        }

        /// <summary>The characters inside the string and char literals of C# source; comments are skipped.</summary>
        public static IEnumerable<char> Literals(string source)
        {
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] == '/' && i + 1 < source.Length && source[i + 1] == '/')
                    i = source.IndexOf('\n', i) < 0 ? source.Length : source.IndexOf('\n', i);
                else if (source[i] == '/' && i + 1 < source.Length && source[i + 1] == '*')
                    i = source.IndexOf("*/", i + 2) < 0 ? source.Length : source.IndexOf("*/", i + 2) + 1;
                else if (source[i] == '"' || source[i] == '\'')
                {
                    char quote = source[i];
                    for (i++; i < source.Length && source[i] != quote && source[i] != '\n'; i++)
                    {
                        // After a backslash the next character is yielded as written, so an
                        // escaped n contributes the letter n.
                        if (source[i] == '\\' && i + 1 < source.Length) i++;
                        yield return source[i];
                    }
                }
            }
        }
    }
}
