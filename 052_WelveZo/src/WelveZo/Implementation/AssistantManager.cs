/*
 * Codec for int values that uses exactly one word. The cast keeps the bit pattern, so -1 is sent
 * as 0xFFFFFFFF and decodes back to -1.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
	[Type(typeof(int))]
	internal sealed class AssistantManager : TypeCodec {
		public AssistantManager() {}
		public override IEnumerable<uint> Encode(object obj) {
			yield return (uint) (int) obj;
		}

		/// <summary>
		/// Throws InvalidOperationException when no word is left, and otherwise reports one word
		/// consumed.
		/// </summary>
		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output) {
			if (!words.MoveNext()) {
				throw new InvalidOperationException();
			}

			uint input = words.Current;
			output = (int) input;
			return 1;
		}
	}
}
