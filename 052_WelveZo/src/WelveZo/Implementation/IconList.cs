/*
 * Codec for byte arrays that spends one word per byte and keeps only the low 8 bits of each word
 * on decode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
	[Type(typeof(byte[]))]
	internal sealed class IconList : TypeCodec {
		public IconList() {}
		public override IEnumerable<uint> Encode(object obj) {
			return (obj as byte[]).Select(value => (uint) value);
		}

		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output) {
			var list = new List<byte>();

			uint wordsRead = 0;

			// The limit is checked before MoveNext, so no word past maxWords is consumed. A short
			// input ends the loop without an exception, and a maxWords of 0 yields an empty array.
			while (wordsRead++ < maxWords && words.MoveNext()) {
				list.Add((byte) words.Current);
			}

			output = list.ToArray();
			return (uint) list.Count;
		}
	}
}
