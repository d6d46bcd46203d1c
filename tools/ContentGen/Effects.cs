using System;

namespace ContentGen
{
    public static class Effects
    {
        public static void Write(Entry entry)
        {
            throw new NotImplementedException("effect");
        }
    }
}
