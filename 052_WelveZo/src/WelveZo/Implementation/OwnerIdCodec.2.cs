using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Implementation
{
	internal static class OwnerIdCodec
	{
		/// <summary>
		/// One 64-bit value split into two 32-bit words.
		/// </summary>
		public const UInt16 WordCount = 2;

        public static IEnumerable<UInt32> Encode(OwnerId ownerId)
        {
            // High word goes first, so the stream carries the value most significant half first.
            yield return ownerId.GetHighWord();
            yield return ownerId.GetLowWord();
        }

        /// <summary>
        /// Gets the first 32 bits of an unsigned 64-bit value (little-endian encoded).
        /// </summary>
        /// <param name="ownerId">The owner id.</param>
        private static UInt32 GetHighWord(this OwnerId ownerId)
        {
            // Example: 0x0000000100000002 gives 0x00000001.
            return (UInt32) (ownerId.Value >> 32);
        }

        /// <summary>
        /// Gets the last 32 bits of an unsigned 64-bit value (little-endian encoded).
        /// </summary>
        /// <param name="ownerId">The owner id.</param>
        private static UInt32 GetLowWord(this OwnerId ownerId)
        {
            // Truncating cast keeps the low 32 bits; the same example gives 0x00000002.
            return (UInt32) ownerId.Value;
        }

        /// <summary>
        /// Decodes an <see cref="OwnerId"/> from a stream of <see cref="UInt32"/>s (little-endian encoded).
        /// </summary>
        /// <param name="words">The words.</param>
        public static OwnerId Decode(IEnumerator<UInt32> words)
        {
            // Word order must match Encode: high word, then low word.
            var fields = words.Take(2);
            return OwnerIdCodec.Combine(fields[0], fields[1]);
        }

        /// <summary>
        /// Combines two unsigned 32-bit values (little-endian encoded) into an single unsigned 64-bit value
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        public static OwnerId Combine(UInt32 left, UInt32 right)
        {
            // An all-zero pair maps to the shared None value instead of a new instance.
            if (left == 0 && right == 0) return OwnerId.None;

            // Example: left 1, right 2 gives 0x0000000100000002.
            return new OwnerId((((UInt64) left) << 32) | right);
        }
	}
}
