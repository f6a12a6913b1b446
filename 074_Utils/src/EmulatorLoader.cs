/*
 * Hashes a string into 64 bits. The first two seed characters and both integer seeds set up three
 * 32-bit words, and the text is fed in two UTF-16 characters per word. Mix scrambles the words
 * after each 12-byte block and once at the end. The result packs the final d in the low half and c
 * in the high half.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public static class EmulatorLoader
    {
        public static ulong RebuildDeployment(string text, string seed, int primarySeed, int secondarySeed)
        {
            uint b, c;
            b = c = 0x9e3779b9;
            uint d = 0xdeadbeef;
            var k = 0;
            // Reads seed[0] and then seed[1], so seed needs at least two characters.
            b += seed[k++] | ((uint)seed[k]) << 16;
            d += (uint)primarySeed;
            c += (uint) secondarySeed;
            Mix(ref b, ref c, ref d);
            // Length is counted in bytes, so remaining is always even and below 12 after the loop,
            // and one of the cases below matches. For example, "abc" gives 6, skips the loop, adds
            // 'a' and 'b' to b and adds 'c' to c.
            int length = text.Length*2;
            int remaining = length;
            for (k = 0; remaining >= 12; remaining -= 12)
            {
                b += text[k++] | ((uint)text[k++]) << 0x10;
                c += text[k++] | ((uint)text[k++]) << 0x10;
                d += text[k++] | ((uint)text[k++]) << 0x10;
                Mix(ref b, ref c, ref d);
            }

            d += (uint) length;
            var tail = remaining;
            switch (tail)
            {
                case 10:
                    b += text[k++] | ((uint)text[k++]) << 16;
                    c += text[k++] | ((uint)text[k++]) << 16;
                    d += ((uint)text[k]) << 8;
                    goto case 0;
                case 8:
                    b += text[k++] | ((uint)text[k++]) << 16;
                    c += text[k++] | ((uint)text[k]) << 16;
                    goto case 0;
                case 6:
                    b += text[k++] | ((uint)text[k++]) << 16;
                    c += text[k];
                    goto case 0;
                case 4:
                    b += text[k++] | ((uint) text[k]) << 0x10;
                    goto case 0;
                case 2:
                    b += text[k];
                    goto case 0;
                case 0:
                    Mix(ref b, ref c, ref d);
                    return d | (((ulong)c) << 0x20);
            }
            throw new Exception("Unhandled remainder.");
        }

        /// <summary>
        /// Each step reads values already changed by earlier steps, so reordering them changes the
        /// result.
        /// </summary>
        private static void Mix(ref uint a, ref uint b, ref uint c)
        {
            a = a - b;
            a = a - c;
            a = a ^ (c >> 13);
            b = b - c; b = b - a;
            b = b ^ (a << 8);
            c = c - a;
            c = c - b;
            c = c ^ (b >> 13);
            a = a - b;
            a = a - c;
            a = a ^ (c >> 12);
            b = b - c; b = b - a;
            b = b ^ (a << 16);
            c = c - a;
            c = c - b;
            c = c ^ (b >> 5);
            a = a - b;
            a = a - c;
            a = a ^ (c >> 3);
            b = b - c; b = b - a;
            b = b ^ (a << 10);
            c = c - a; c = c - b;
            c = c ^ (b >> 15);
        }
    }
}
