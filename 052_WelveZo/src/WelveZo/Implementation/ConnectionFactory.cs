/*
 * Codec for float values that uses one word holding the IEEE 754 bit pattern. For example, 1.0f
 * becomes 0x3F800000.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
	[Type(typeof(float))]
	internal sealed class ConnectionFactory : TypeCodec {
		public ConnectionFactory() {}
		public override IEnumerable<uint> Encode(object obj) {
			byte[] bytes = BitConverter.GetBytes((float) obj);
			yield return BitConverter.ToUInt32(bytes, 0);
		}

		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output) {
			if (!words.MoveNext()) {
				throw new InvalidOperationException();
			}

			// Encoding and decoding both use BitConverter with the machine byte order, so the bits
			// survive the round trip unchanged.
			byte[] bytes = BitConverter.GetBytes(words.Current);
			output = BitConverter.ToSingle(bytes, 0);
			return 1;
		}
	}
}
