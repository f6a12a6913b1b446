using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Provides word encoding and decoding to/from the .NET Type uint
	/// </summary>
	[TypeAttribute(typeof(uint))]
	internal sealed class TextFileFactoryMethodTree : TypeCodec
	{
		public TextFileFactoryMethodTree()
		{
		}

		#region Overrides of TypeCodec

		/// <summary>
		/// Encodes an Object.
		/// Precondition: obj is of type that matches EncodedType
		/// </summary>
		/// <param name="obj">The object to encode.</param>
		/// <returns>Array of words.</returns>
		public override IEnumerable<uint> Encode(object obj)
		{
			// A boxed uint is unboxed directly; other values are unboxed as int
			// before the cast, so negative ints wrap, e.g. -1 becomes 0xFFFFFFFF.
			yield return obj is uint ? (uint) obj : (uint) (int) obj;
		}

		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
		{
			// Throws rather than returning 0 words when the stream is empty.
			if (!words.MoveNext()) {
				throw new InvalidOperationException();
			}

			var result = words.Current;
			// Decoded as a uint, which Encode also accepts.
			output = result;
			return 1;
		}

		#endregion
	}
}
