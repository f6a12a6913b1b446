using System;
using System.Collections.Generic;

using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Encodes floating point values.
	/// </summary>
	[global::PRIRORA.WelveZo.TypeAttribute(typeof(float))]
	internal sealed class FloatCodec : TypeCodec
	{
		public FloatCodec()
		{
		}

		/// <summary>
		/// <see cref="TypeCodec.Encode"/>
		/// </summary>
		public override IEnumerable<uint> Encode(object obj)
		{
			// This is inefficient. We could be considerably smarter here
			byte[] encodedFloat = BitConverter.GetBytes((float)obj);
			// The float's bit pattern is reinterpreted as a word, not converted numerically, so
			// 1.0f becomes 0x3F800000.
			yield return BitConverter.ToUInt32(encodedFloat, 0);
		}

		/// <summary>
		/// <see cref="TypeCodec.Decode"/>
		/// </summary>
		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
		{
			// Reading past the end of the words is an error rather than a default value; maxWords
			// is not consulted.
			if (!words.MoveNext())
			{
				throw new InvalidOperationException();
			}

			byte[] unencodedFloat = BitConverter.GetBytes(words.Current);
			// Reverses Encode bit for bit, so NaN and infinity survive the round trip.
			output = BitConverter.ToSingle(unencodedFloat, 0);

			// A float always takes exactly one word.
			return 1;
		}
	}
}
