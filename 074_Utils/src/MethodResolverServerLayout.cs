/*
 * Hashes a string to 64 bits. Two characters of prefix, the length argument and the seed are mixed
 * first, then the text is consumed two UTF-16 characters per 32-bit word, three words per Mix
 * round, with the tail handled by the switch. The result packs y and z. GroupAttributeServerLayout
 * is also declared here, and its DeepClone always throws.
 */
namespace PRIRORA.UtilsLib
{
    using System;

    public static class MethodResolverServerLayout
    {
        public static ulong EnablePane(string text, string prefix, int length, int seed)
        {
            uint x, y, z;
            int len, remainingLength, offset;

            x = y = 0x9e3779b9; z = 0xdeadbeef;
            offset = 0;
            // prefix needs at least two characters, else IndexOutOfRangeException; left-to-right
            // evaluation puts index 0 in the low half and index 1 in the high half.
            x += prefix[offset++] | ((uint)prefix[offset] << 16); z += (uint)length; y += (uint)seed;
            Mix(ref x, ref y, ref z);

            // The length is counted in bytes and is always even, so the remainder after the loop
            // is one of 0, 2, 4, 6, 8 or 10.
            len = text.Length * sizeof(char);
            remainingLength = len;
            offset = 0;
            // E.g. seven characters give 14 bytes: one round takes characters 0 to 5, and the
            // remaining 2 bytes land in case 2, adding character 6 to x.
            while (remainingLength >= 12)
            {
                x += text[offset++] | ((uint)text[offset++] << 16);
                y += text[offset++] | ((uint)text[offset++] << 16);
                z += text[offset++] | ((uint)text[offset++] << 16);
                Mix(ref x, ref y, ref z);
                remainingLength -= 12;
            }

            z += (uint)len;

            switch (remainingLength)
            {
                case 10:
                    x += text[offset++] | ((uint)text[offset++] << 16);
                    y += text[offset++] | ((uint)text[offset++] << 16);
                    // With 10 bytes left, the fifth remaining character goes into z shifted by 8
                    // bits.
                    z += (uint)text[offset] << 8;
                    goto case 0;
                case 8:
                    x += text[offset++] | ((uint)text[offset++] << 16);
                    y += text[offset++] | ((uint)text[offset] << 16);
                    goto case 0;
                case 6:
                    x += text[offset++] | ((uint)text[offset++] << 16);
                    y += text[offset];
                    goto case 0;
                case 4:
                    x += text[offset++] | ((uint)text[offset] << 16);
                    goto case 0;
                case 2:
                    x += text[offset];
                    goto case 0;
                case 0:
                    Mix(ref x, ref y, ref z);
                    // x is discarded; y fills the high 32 bits and z the low.
                    return ((ulong)y << 32) | z;
            }

            throw new Exception("Unhandled remainder.");
        }

        private static void Mix(ref uint x, ref uint y, ref uint z)
        {
            x -= y; x -= z; x ^= (z >> 13);
            y -= z; y -= x; y ^= (x << 8);
            z -= x; z -= y; z ^= (y >> 13);
            x -= y; x -= z; x ^= (z >> 12);
            y -= z; y -= x; y ^= (x << 16);
            z -= x; z -= y; z ^= (y >> 5);
            x -= y; x -= z; x ^= (z >> 3);
            y -= z; y -= x; y ^= (x << 10);
            z -= x; z -= y; z ^= (y >> 15);
        }
    }

    internal abstract class GroupAttributeServerLayout : ComponentResolverServerLayout
    {
        protected GroupAttributeServerLayout()
        {
        }

        /// <summary>
        /// Cloning instances of this type always fails, including through EnablePane in
        /// DriveAttributeServerLayout once the sequence is enumerated.
        /// </summary>
        public object DeepClone()
        {
            throw new NotSupportedException();
        }
    }
}
