using System;
using System.Collections;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Encode always yields no words, so any value passed in encodes as an empty stream.
	/// </summary>
	internal abstract class SolutionListMethodTree : Streaming.TypeCodec
	{
		protected SolutionListMethodTree()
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
			yield break;
		}

		#endregion
	}
}
