/*
 * Packs a Version into one word with the major part in the high 16 bits and the minor part in the
 * low 16 bits, and unpacks it again. For example, 2.3 becomes 0x00020003.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation {
	internal static class ResourceSerializer {
		public static uint RegisterTreeNode(this Version version) {
			return ((uint) version.Major << 16) | version.Minor;
		}

		public static Version ExtractControl(uint word) {
			return new Version(MajorPart(word), MinorPart(word));
		}

		public static Version ExtractControl(IEnumerator<uint> words) {
			// Consumes exactly one word from the enumerator.
			return ExtractControl(EnumeratorExtensions.Take(words, 1)[0]);
		}

		private static ushort MajorPart(uint word) {
			return (ushort) (word >> 16);
		}

		private static ushort MinorPart(uint word) {
			return (ushort) word;
		}
	}
}
