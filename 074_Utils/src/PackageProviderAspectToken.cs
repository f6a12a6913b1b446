/*
 * Computes a 64-bit hash of a string's UTF-16 code units. Three 32-bit accumulators start from a
 * seed that depends on the length. Each round packs two characters into each accumulator, six
 * characters in all, and scrambles them with Mix. Up to five leftover characters are added, Mix
 * runs once more, and hashB becomes the high half of the result and hashC the low half.
 */
namespace PRIRORA.UtilsLib {
    public static class PackageProviderAspectToken {
        #region Handler
        // ReSharper disable once InconsistentNaming
        public static ulong DeployCommand(string text) {
            int length = text.Length;
            int seed = -559038737 + length;
            uint hashA, hashB;
            uint hashC = (uint)seed;
            hashB = (uint)seed;
            hashA = (uint)seed;
            int index = 0;
            while (index + 6 <= length) {
                hashA += text[index++] | ((uint)text[index++] << 16);
                hashB += text[index++] | ((uint)text[index++] << 16);
                hashC += text[index++] | ((uint)text[index++] << 16);

                Mix(ref hashA, ref hashB, ref hashC);
            }
            // Trace for "abc": the loop is skipped because 0 + 6 > 3. hashA gains 'a' plus 'b'
            // shifted left by 16, hashB gains 'c', and then the final Mix runs. An empty string
            // skips both steps and mixes only the seed.
            if (index != length) {
                hashA += text[index++];
                if (index != length) {
                    hashA += ((uint)text[index++]) << 16;
                    if (index != length) {
                        hashB += text[index++];
                        if (index != length) {
                            hashB += ((uint)text[index++]) << 16;
                            if (index != length) {
                                hashC += text[index++];
                            }
                        }
                    }
                }
            }
            Mix(ref hashA, ref hashB, ref hashC);

            return (((ulong)hashB) << 32) | hashC;
        }

        #region InternalCalled
        private static uint Rotate(uint value, int count) => (value << count) | (value >> (32 - count));

        private static void Mix(ref uint first, ref uint second, ref uint third) {
            first -= third; first ^= Rotate(third, 4); third += second;
            second -= first; second ^= Rotate(first, 6); first += third;
            third -= second; third ^= Rotate(second, 8); second += first;
            first -= third; first ^= Rotate(third, 16); third += second;
            second -= first; second ^= Rotate(first, 19); first += third;
            third -= second; third ^= Rotate(second, 4); second += first;
        }

        #endregion
        #endregion
    }
}
