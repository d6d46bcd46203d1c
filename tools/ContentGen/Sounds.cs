using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentGen
{
    /// <summary>Silent songs.</summary>
    public static class Sounds
    {
        const int Rate = 22050;

        /// <summary>A Song: the XNB names NAME.ogg beside it, a silent Ogg Vorbis stream.</summary>
        public static void WriteSong(Entry entry)
        {
            int ms = int.Parse(entry.Get("ms", "1000"));
            string path = Program.OutputPath(entry.Name, ".ogg");
            File.WriteAllBytes(path, SilentOgg(Rate * ms / 1000));
            Xnb xnb = new Xnb();
            xnb.Begin(0, "SongReader", "Int32Reader");
            xnb.Obj(1);
            xnb.Write(Path.GetFileName(path));
            xnb.Obj(2);
            xnb.Write(ms);
            xnb.Save(Program.OutputPath(entry.Name, ".xnb"));
        }

        /// <summary>
        /// A mono Vorbis stream of the given number of silent samples: the three header packets with
        /// the smallest setup (one codebook, floor, residue, mapping and mode, all short blocks of 256),
        /// then one-byte audio packets whose floor is unused, so each decodes to 128 zero samples.
        /// </summary>
        static byte[] SilentOgg(int samples)
        {
            Bits identification = new Bits();
            identification.Bytes(1, "vorbis");
            identification.Add(0, 32);
            identification.Add(1, 8);
            identification.Add(Rate, 32);
            identification.Add(0, 32); identification.Add(0, 32); identification.Add(0, 32);
            identification.Add(8, 4);
            identification.Add(11, 4);
            identification.Add(1, 8);

            Bits comment = new Bits();
            comment.Bytes(3, "vorbis");
            comment.Add("ContentGen".Length, 32);
            comment.Bytes(-1, "ContentGen");
            comment.Add(0, 32);
            comment.Add(1, 8);

            Bits setup = new Bits();
            setup.Bytes(5, "vorbis");
            setup.Add(0, 8);
            setup.Add(0x564342, 24);
            setup.Add(1, 16);
            setup.Add(2, 24);
            setup.Add(0, 1); setup.Add(0, 1);
            setup.Add(0, 5); setup.Add(0, 5);
            setup.Add(0, 4);
            setup.Add(0, 6); setup.Add(0, 16);
            setup.Add(0, 6); setup.Add(1, 16);
            setup.Add(0, 5); setup.Add(1, 2); setup.Add(8, 4);
            setup.Add(0, 6); setup.Add(0, 16);
            setup.Add(0, 24); setup.Add(0, 24); setup.Add(31, 24); setup.Add(0, 6); setup.Add(0, 8);
            setup.Add(0, 3); setup.Add(0, 1);
            setup.Add(0, 6); setup.Add(0, 16);
            setup.Add(0, 1); setup.Add(0, 1); setup.Add(0, 2);
            setup.Add(0, 8); setup.Add(0, 8); setup.Add(0, 8);
            setup.Add(0, 6);
            setup.Add(0, 1); setup.Add(0, 16); setup.Add(0, 16); setup.Add(0, 8);
            setup.Add(1, 1);

            MemoryStream ogg = new MemoryStream();
            OggPage(ogg, 2, 0, 0, identification.ToArray());
            OggPage(ogg, 0, 0, 1, comment.ToArray(), setup.ToArray());
            // Pages of up to 200 packets; a page's granule position counts the samples decoded by
            // its last packet, and the last page's trims the stream to the exact length.
            int packets = (samples + 127) / 128 + 1;
            for (int first = 0, sequence = 2; first < packets; first += 200, sequence++)
            {
                int count = Math.Min(200, packets - first);
                bool last = first + count == packets;
                OggPage(ogg, (byte)(last ? 4 : 0), Math.Min(samples, (first + count - 1) * 128), sequence,
                    Enumerable.Repeat(new byte[1], count).ToArray());
            }
            return ogg.ToArray();
        }

        /// <summary>One Ogg page holding whole packets (each under 255 bytes).</summary>
        static void OggPage(Stream stream, byte flags, long granule, int sequence, params byte[][] packets)
        {
            MemoryStream page = new MemoryStream();
            BinaryWriter w = new BinaryWriter(page);
            w.Write(Encoding.ASCII.GetBytes("OggS"));
            w.Write((byte)0);
            w.Write(flags);
            w.Write(granule);
            w.Write(1);
            w.Write(sequence);
            w.Write(0);
            w.Write((byte)packets.Length);
            foreach (byte[] packet in packets) w.Write((byte)packet.Length);
            foreach (byte[] packet in packets) w.Write(packet);
            byte[] bytes = page.ToArray();
            uint crc = 0;
            foreach (byte b in bytes)
            {
                crc ^= (uint)b << 24;
                for (int i = 0; i < 8; i++) crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
            }
            BitConverter.GetBytes(crc).CopyTo(bytes, 22);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Packs values least significant bit first, as Vorbis packets are read.</summary>
        class Bits
        {
            List<byte> bytes = new List<byte>();
            int used;

            public void Add(long value, int count)
            {
                for (int i = 0; i < count; i++, used = (used + 1) % 8)
                {
                    if (used == 0) bytes.Add(0);
                    bytes[bytes.Count - 1] |= (byte)(((value >> i) & 1) << used);
                }
            }

            /// <summary>A packet type byte (none if negative) and ASCII text.</summary>
            public void Bytes(int type, string text)
            {
                if (type >= 0) Add(type, 8);
                foreach (char c in text) Add(c, 8);
            }

            public byte[] ToArray() { return bytes.ToArray(); }
        }
    }
}
