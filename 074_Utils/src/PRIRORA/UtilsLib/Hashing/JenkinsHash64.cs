using System.Text;

namespace PRIRORA.UtilsLib.Hashing
{
    /// <summary>
    /// Bob Jenkins' one-at-a-time hash, run in 64 bits, over the parts of an id.
    /// </summary>
    public static class JenkinsHash64
    {
        /// <summary>
        /// Hash of a name, a second name and two numbers, taken in that order. The names are hashed
        /// as UTF-8 with a zero byte after each, so ("ab", "c") and ("a", "bc") differ.
        /// </summary>
        public static ulong Calculate(string name, string secondName, int first, int second)
        {
            ulong hash = 0;
            hash = Add(hash, name);
            hash = Add(hash, secondName);
            hash = Add(hash, first);
            hash = Add(hash, second);
            return Finish(hash);
        }

        private static ulong Add(ulong hash, string text)
        {
            if (text != null)
                foreach (var b in Encoding.UTF8.GetBytes(text))
                    hash = Mix(hash, b);
            return Mix(hash, 0);
        }

        private static ulong Add(ulong hash, int value)
        {
            for (int shift = 0; shift < 32; shift += 8)
                hash = Mix(hash, (byte)(value >> shift));
            return hash;
        }

        private static ulong Mix(ulong hash, byte b)
        {
            unchecked
            {
                hash += b;
                hash += hash << 10;
                hash ^= hash >> 6;
                return hash;
            }
        }

        private static ulong Finish(ulong hash)
        {
            unchecked
            {
                hash += hash << 3;
                hash ^= hash >> 11;
                hash += hash << 15;
                return hash;
            }
        }
    }
}
