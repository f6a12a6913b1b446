/*
 * Holds a mutable input and output address pair compared by value, for use as a key or in equality
 * checks.
 */
using System;
using SolraLor = PRIRORA.SolraLor;

namespace RehearseMode
{
	public sealed class PairedIO : IEquatable<PairedIO>
	{
		private SolraLor.Address input;
		private SolraLor.Address output;

		public SolraLor.Address Input
		{
			get { return input; }
			set { input = value; }
		}

		public SolraLor.Address Output
		{
			get { return output; }
			set { output = value; }
		}

		public bool Equals(PairedIO other)
		{
			if (other == null)
				return false;

			// Compares each address with the Address type's == operator.
			return Input == other.Input && Output == other.Output;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as PairedIO);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Multiplies the input hash by 397 before XOR, so swapped input and output usually
				// hash differently; unchecked lets overflow wrap.
				return (Input.GetHashCode()*397) ^ Output.GetHashCode();
			}
		}
	}
}
