/*
 * Computes a 64-bit hash of a string, seeded by the first two characters of a prefix and by two
 * integer seeds. Each UTF-16 character counts as two bytes; characters are packed in pairs into
 * 32-bit words and added to three running accumulators. Mix scrambles the accumulators after the
 * seed step, after every six characters, and once more after the leftover characters. The result
 * joins two of the three accumulators.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public static class FunctionFactory
    {
        /// <summary>
        /// The prefix must have at least two characters, and only those two are read, so prefixes
        /// that share their first two characters give the same hash.
        /// </summary>
        public static ulong ProcessVector(string text, string prefix, int seedC, int seedB)
        {
            uint hashA, hashB;
            hashA = hashB = 2654435769; // Good random number!
            uint hashC = 3735928559;

            int index = 0;
            // C# evaluates left to right, so prefix[0] fills the low 16 bits of the word and
            // prefix[1] the high 16 bits.
            hashA += prefix[index++] | ((uint) prefix[index] << 16);
            hashC += (uint) seedC;
            hashB += (uint) seedB;
            Mix(ref hashA, ref hashB, ref hashC);

            // Two bytes per character means remaining is always even.
            int byteLength = text.Length*2;
            int remaining = byteLength;
            index = 0;

            // Each round takes six characters, two per accumulator. Example: a 7-character text is
            // 14 bytes, so one round runs and leaves 2 bytes for the switch.
            while (remaining >= 12)
            {
                hashA += text[index++] | ((uint) text[index++] << 16);
                hashB += text[index++] | ((uint) text[index++] << 16);
                hashC += text[index++] | ((uint) text[index++] << 16);
                Mix(ref hashA, ref hashB, ref hashC);
                remaining -= 12;
            }

            // Adding the byte length makes texts that differ only by trailing '\0' characters hash
            // differently, because adding a zero character changes nothing else.
            hashC += (uint) byteLength;

            switch (remaining)
            {
                case 10:
                    hashA += text[index++] | ((uint) text[index++] << 16);
                    hashB += text[index++] | ((uint) text[index++] << 16);
                    // The fifth leftover character goes in shifted left by 8 bits rather than
                    // packed with a partner.
                    hashC += (uint) text[index] << 8;
                    break;
                case 8:
                    hashA += text[index++] | ((uint) text[index++] << 16);
                    hashB += text[index++] | ((uint) text[index] << 16);
                    break;
                case 6:
                    hashA += text[index++] | ((uint) text[index++] << 16);
                    hashB += text[index];
                    break;
                case 4:
                    hashA += text[index++] | ((uint) text[index] << 16);
                    break;
                case 2:
                    hashA += text[index];
                    break;
                case 0:
                    break;
                // No string reaches this case, because remaining is even and below 12 after the
                // loop.
                default:
                    throw new Exception("Unhandled remainder.");
            }

            Mix(ref hashA, ref hashB, ref hashC);
            // hashC fills the low 32 bits and hashB the high 32 bits. hashA only affects the
            // result through the mixing.
            return hashC | ((ulong) hashB << 32);
        }

        /// <summary>
        /// Three rounds of subtract-and-XOR-shift steps. Each step changes one accumulator using
        /// the other two, so every input word affects all three accumulators.
        /// </summary>
        private static void Mix(ref uint hashA, ref uint hashB, ref uint hashC)
        {
            hashA -= hashB;
            hashA -= hashC;
            hashA ^= hashC >> 13;
            hashB -= hashC;
            hashB -= hashA;
            hashB ^= hashA << 8;
            hashC -= hashA;
            hashC -= hashB;
            hashC ^= hashB >> 13;
            hashA -= hashB;
            hashA -= hashC;
            hashA ^= hashC >> 12;
            hashB -= hashC;
            hashB -= hashA;
            hashB ^= hashA << 16;
            hashC -= hashA;
            hashC -= hashB;
            hashC ^= hashB >> 5;
            hashA -= hashB;
            hashA -= hashC;
            hashA ^= hashC >> 3;
            hashB -= hashC;
            hashB -= hashA;
            hashB ^= hashA << 10;
            hashC -= hashA;
            hashC -= hashB;
            hashC ^= hashB >> 15;
        }
    }
}
