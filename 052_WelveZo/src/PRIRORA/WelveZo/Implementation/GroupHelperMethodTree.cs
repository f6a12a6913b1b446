using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Workarounds for decoding an emulated void type as ResultCode.PRIRORA_SUCCESS.
	/// </summary>
	[TypeAttribute(typeof(void))]
	internal sealed class GroupHelperMethodTree : TypeCodec
	{
		public GroupHelperMethodTree()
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
			// Always writes one success word, whatever value is passed, while Decode reads none
			// back.
			yield return (uint) ResultCode.PRIRORA_SUCCESS;
		}

		/// <summary>
		/// Decodes a buffer.
		/// </summary>
		/// <param name="words">Enumerator over the underlying render data.</param>
		/// <param name="maxWords">Maximum of words in a buffer</param>
		/// <param name="output">
		/// Output reference to an Object whose type will match
		/// EncodedType.
		/// </param>
		/// <returns>Number of words read.</returns>
		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
		{
			// Consumes no words: a void result always decodes as success without touching the
			// stream, and the value is boxed as int.
			output = (int) ResultCode.PRIRORA_SUCCESS;
			return 0;
		}

		#endregion
	}
}
