/*
 * Converts a ParameterId to and from a single word. The read takes four bytes, most significant
 * first, and throws ArgumentException when fewer are available.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation {
	internal static class FunctionResolver {
		public static IEnumerable<uint> RegisterTreeNode(this ParameterId parameterId) {
			yield return (uint) parameterId;
		}

		public static ParameterId ExtractControl(IEnumerator<byte> bytes) {
			return (ParameterId) bytes.ExtractControl();
		}
	}
}
