using System;
using System.Collections.Generic;

using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Encodes int values.
	/// </summary>
	[global::PRIRORA.WelveZo.TypeAttribute(typeof(int))]
	internal sealed class IntCodec : TypeCodec
	{
		public IntCodec()
		{
		}

		/// <summary>
		/// <see cref="TypeCodec.Encode"/>
		/// </summary>
		public override IEnumerable<uint> Encode(object obj)
		{
			// Unchecked reinterpretation keeps the sign bits, so -1 is sent as 0xFFFFFFFF.
			yield return unchecked((uint)(int)obj);
		}

		/// <summary>
		/// <see cref="TypeCodec.Decode"/>
		/// </summary>
		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
		{
			if (!words.MoveNext())
			{
				// Running out of words means a truncated message, so decoding stops instead of
				// inventing a value.
				throw new InvalidOperationException();
			}
			uint decoded = words.Current;
			// Reinterprets the word back into a signed value, so 0xFFFFFFFF decodes to -1.
			output = unchecked((int)decoded);

			// Indicate one word was read
			int decodedWordItemCount = 1;
			return unchecked((uint)decodedWordItemCount);
		}
	}
}
