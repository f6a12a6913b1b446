/*
 * Codec for AnalogueInputMode that stores the enum value in one word through 64-bit casts.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
	[Type(typeof(AnalogueInputMode))]
	internal sealed class MethodCollection : TypeCodec {
		public MethodCollection() {}
		public override IEnumerable<uint> Encode(object obj) {
			yield return (uint) (ulong) (AnalogueInputMode) obj;
		}

		/// <summary>
		/// Throws InvalidOperationException when no word remains, and otherwise consumes exactly
		/// one.
		/// </summary>
		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output) {
			if (!words.MoveNext()) {
				throw new InvalidOperationException();
			}

			uint input = words.Current;
			output = (AnalogueInputMode) (long) input;
			return 1;
		}
	}
}
