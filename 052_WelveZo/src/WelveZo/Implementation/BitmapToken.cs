/*
 * Folds a sequence of words into a 32-bit checksum.
 */
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation {
	internal static class BitmapToken {
		public static uint RegisterTreeNode(this IEnumerable<uint> words) {
			long checksum = 0;
			foreach (uint word in words) {
				// Rotates the running value right by one bit within 32 bits, then adds the word
				// modulo 2^32. For example, words {1, 1} give 1, then 0x80000000 + 1 = 0x80000001.
				checksum = (checksum >> 1) + ((checksum & 1) << 0x1f);
				checksum += word;
				checksum &= 0xffffffff;
			}
			return (uint) checksum;
		}
	}
}
