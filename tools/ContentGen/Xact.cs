/*
 * Generates a matched set of XACT files from one entry: a global settings file with categories and
 * variables, a wave bank holding one silent wave, and a sound bank with one cue per name. Write
 * takes the bank name from the wave bank's file name and passes it to both bank writers. That
 * keeps the sound bank's wave bank reference equal to the name stored inside the wave bank. Each
 * writer builds its bytes in a MemoryStream, placing tables at offsets computed from fixed header
 * sizes, then writes the file at once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGen
{
    /// <summary>
    /// XACT files: a global settings file (.xgs), an in-memory wave bank (.xwb) holding one silent
    /// wave, and a sound bank (.xsb) with one simple cue per name, each playing that wave.
    /// </summary>
    public static class Xact
    {
        const int Rate = 22050;

        public static void Write(Entry entry)
        {
            // The entry's own name is the settings file, Args[0] is the wave bank and Args[1] is
            // the sound bank.
            if (entry.Args.Count != 2)
                throw new System.FormatException("xact needs XGS XWB XSB");
            WriteSettings(entry.Name, new[] { "Global", "Default" }, entry.List("variables"));
            string bankName = Path.GetFileNameWithoutExtension(entry.Args[0]);
            WriteWaveBank(entry.Args[0], bankName);
            WriteSoundBank(entry.Args[1], bankName, entry.List("cues"), entry.List("loop"));
        }

        static void WriteSettings(string file, string[] categories, string[] cueVariables)
        {
            // XACT's own variables (name, flags: 1 public, 2 read-only, 4 per cue; initial, min, max).
            List<(string name, byte flags, float initial, float min, float max)> variables = new List<(string, byte, float, float, float)>
            {
                ("SpeedOfSound", 1, 343.5f, 0, 1e6f), ("ReleaseTime", 5, 0, 0, 15000), ("AttackTime", 5, 0, 0, 15000),
                ("NumCueInstances", 7, 0, 0, 1024), ("Distance", 5, 0, 0, 1e6f), ("DopplerPitchScalar", 5, 1, 0, 4),
                ("OrientationAngle", 5, 0, -180, 180),
            };
            // Each cue variable from the entry is appended after the built-ins with flags 5 and a
            // range of -1e6 to 1e6.
            variables.AddRange(cueVariables.Select(v => (v, (byte)5, 0f, -1e6f, 1e6f)));

            BinaryWriter w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            foreach (ushort v in new ushort[] { 46, 42, 0 }) w.Write(v);
            w.Write(0); w.Write(0);
            w.Write((byte)1);
            foreach (int v in new[] { categories.Length, variables.Count, 0, 0, 0, 0, 0 }) w.Write((ushort)v);
            // The header ends at byte 77, category records take 10 bytes and variable records take
            // 13 (a flag byte and three floats), so with 2 categories the variables start at 97.
            int categoryOffset = 77, variableOffset = categoryOffset + 10 * categories.Length;
            byte[] categoryNames = Names(categories), variableNames = Names(variables.Select(v => v.name));
            // Name tables follow the records: with only the 7 built-ins, category names start at
            // 97 + 91 = 188, and "Global" and "Default" with terminators take 15 bytes, putting
            // variable names at 203.
            int categoryNamesOffset = variableOffset + 13 * variables.Count;
            int variableNamesOffset = categoryNamesOffset + categoryNames.Length;
            int end = variableNamesOffset + variableNames.Length;
            foreach (int v in new[] { categoryOffset, variableOffset, 0, 0, 0, 0, categoryNamesOffset, variableNamesOffset, end, 0, end })
                w.Write(v);
            for (int i = 0; i < categories.Length; i++)
            {
                w.Write((byte)255);
                w.Write((ushort)0); w.Write((ushort)0);
                w.Write((byte)0);
                // Only the first category, Global, gets 0xFFFF in this field.
                w.Write((ushort)(i == 0 ? 0xFFFF : 0));
                w.Write((byte)0xB4);
                w.Write((byte)2);
            }
            foreach (var v in variables)
            {
                w.Write(v.flags); w.Write(v.initial); w.Write(v.min); w.Write(v.max);
            }
            w.Write(categoryNames);
            w.Write(variableNames);
            File.WriteAllBytes(Program.OutputPath(file, ""), ((MemoryStream)w.BaseStream).ToArray());
        }

        static void WriteWaveBank(string file, string bankName)
        {
            // One wave: 0.1 s of 16-bit mono silence, data aligned to 2048 bytes.
            int length = Rate / 10 * 2, dataOffset = 2048;
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46); w.Write(44);
            // Region table: bank data at 52 for 96 bytes, the one entry at 148 for 24 bytes, then
            // wave data at 2048 for length bytes, and 52 + 96 is exactly where that entry begins.
            foreach (int v in new[] { 52, 96, 148, 24, 0, 0, 0, 0, dataOffset, length }) w.Write(v);
            w.Write(0);
            w.Write(1);
            w.Write(Fixed(bankName, 64));
            w.Write(24); w.Write(64); w.Write(2048); w.Write(0); w.Write(0L);
            w.Write(0);
            w.Write((1 << 2) | (Rate << 5) | (2 << 23) | (1 << 31));
            w.Write(0); w.Write(length); w.Write(0); w.Write(0);
            // The header ends at byte 172, so this padding carries the data to 2048 and supplies
            // the 4410 silent bytes, giving a 6458-byte file.
            w.Write(new byte[dataOffset - 172 + length]);
            File.WriteAllBytes(Program.OutputPath(file, ""), ((MemoryStream)w.BaseStream).ToArray());
        }

        static void WriteSoundBank(string file, string bankName, string[] cues, string[] loops)
        {
            byte[] cueNames = Names(cues);
            // The header is 74 bytes, followed by this bank's name and the wave bank name at 64
            // bytes each, then 5-byte cue records, so cues "a" and "bb" put the name table at 212
            // and the sounds at 217.
            int waveBankNames = 74 + 64, simpleCues = waveBankNames + 64, cueNameTable = simpleCues + 5 * cues.Length;
            int sounds = cueNameTable + cueNames.Length;

            // Sounds: a simple sound on track 0 of bank 0, or for a looping cue a complex sound with
            // one clip whose event list is one PlayWave looping for ever.
            BinaryWriter s = new BinaryWriter(new MemoryStream());
            List<int> soundOffsets = new List<int>();
            foreach (string cue in cues)
            {
                // Sounds go to a separate stream first, so each cue's absolute offset is known
                // before the cue records are written.
                soundOffsets.Add(sounds + (int)s.BaseStream.Length);
                // Names that appear only in the loop list and not among the cues produce nothing.
                bool loop = loops.Contains(cue);
                s.Write((byte)(loop ? 1 : 0));
                s.Write((ushort)1);
                s.Write((byte)0xB4);
                s.Write((short)0);
                s.Write((byte)0);
                s.Write((ushort)(loop ? 19 : 12));
                if (!loop)
                {
                    s.Write((ushort)0);
                    s.Write((byte)0);
                    continue;
                }
                s.Write((byte)1);
                s.Write((byte)0xB4);
                // This is the absolute offset of the byte just past this int and the two ushorts
                // after it, where the clip's event data begins.
                s.Write(sounds + (int)s.BaseStream.Length + 8);
                s.Write((ushort)0); s.Write((ushort)0);
                s.Write((byte)1);
                s.Write(1);
                s.Write((ushort)0);
                s.Write((byte)0); s.Write((byte)0);
                s.Write((ushort)0);
                s.Write((byte)0);
                s.Write((byte)255);
                s.Write((ushort)0); s.Write((ushort)0);
            }

            BinaryWriter w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            foreach (ushort v in new ushort[] { 46, 43, 0 }) w.Write(v);
            w.Write(0); w.Write(0);
            w.Write((byte)1);
            w.Write((ushort)cues.Length); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)cues.Length);
            w.Write((byte)1);
            w.Write((ushort)cues.Length);
            w.Write((ushort)cueNames.Length);
            w.Write((ushort)0);
            foreach (int v in new[] { simpleCues, 0, cueNameTable, 0, 0, 0, waveBankNames, 0, 0, 0 }) w.Write(v);
            w.Write(Fixed(Path.GetFileNameWithoutExtension(file), 64));
            w.Write(Fixed(bankName, 64));
            // Each cue record is a zero byte followed by its sound's absolute offset, in cue
            // order.
            foreach (int offset in soundOffsets)
            {
                w.Write((byte)0);
                w.Write(offset);
            }
            w.Write(cueNames);
            w.Write(((MemoryStream)s.BaseStream).ToArray());
            File.WriteAllBytes(Program.OutputPath(file, ""), ((MemoryStream)w.BaseStream).ToArray());
        }

        /// <summary>Null-terminated UTF-8 names, one after another.</summary>
        static byte[] Names(IEnumerable<string> names)
        {
            return names.SelectMany(n => Encoding.UTF8.GetBytes(n).Append((byte)0)).ToArray();
        }

        static byte[] Fixed(string name, int length)
        {
            byte[] bytes = new byte[length];
            // At most length - 1 bytes are copied, so the field always ends in at least one zero,
            // and shorter names are zero-padded.
            Encoding.UTF8.GetBytes(name).Take(length - 1).ToArray().CopyTo(bytes, 0);
            return bytes;
        }
    }
}
