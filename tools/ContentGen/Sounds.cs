using System;

namespace ContentGen
{
    /// <summary>Silent sound effects and songs.</summary>
    public static class Sounds
    {
        const int Rate = 22050;

        public static void WriteSoundEffect(Entry entry)
        {
            int ms = int.Parse(entry.Get("ms", "100"));
            int frames = Rate * ms / 1000;
            Xnb xnb = new Xnb();
            xnb.Begin(0, "SoundEffectReader");
            xnb.Obj(1);
            xnb.Write(18);
            xnb.Write((ushort)1);
            xnb.Write((ushort)1);
            xnb.Write(Rate);
            xnb.Write(Rate * 2);
            xnb.Write((ushort)2);
            xnb.Write((ushort)16);
            xnb.Write((ushort)0);
            xnb.Write(frames * 2);
            xnb.Write(new byte[frames * 2]);
            xnb.Write(0);
            xnb.Write(0);
            xnb.Write(ms);
            xnb.Save(Program.OutputPath(entry.Name, ".xnb"));
        }

        public static void WriteSong(Entry entry)
        {
            throw new NotImplementedException("song");
        }
    }
}
