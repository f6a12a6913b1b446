/*
 * Defines the text-carrying prepare and value event arguments. Equality requires the same runtime
 * type and then compares the text ordinally, with two null texts counting as equal, and the hash
 * is taken from the text alone. EmptyString is a shared instance holding an empty string.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[DataContract]
	public class TextPrepareEventArgs : PrepareEventArgs, IAcceptsTextValues
	{
	}

	/// <summary>
	/// Tag 100 lets a TempTextValueEventArgs sent as this type keep its runtime type.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(TempTextValueEventArgs))]
	[DataContract]
	public class TextValueEventArgs : ValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		public string TxtValue { get; private set; }

		public TextValueEventArgs()
		{
		}

		public TextValueEventArgs(string txtValue)
		{
			TxtValue = txtValue;
		}

		/// <summary>
		/// Copies only the text of the given instance.
		/// </summary>
		public TextValueEventArgs(TextValueEventArgs e) : this(e.TxtValue)
		{
		}

		// RULE: If derived classes add properties, they should implement their own 'Equals'.

		public bool Equals(TextValueEventArgs other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			// Because of this check, a TempTextValueEventArgs and a TextValueEventArgs holding the
			// same text are unequal.
			if (other.GetType() != GetType())
				return false;

			if (TxtValue == other.TxtValue)
				return true;

			if (TxtValue == null || other.TxtValue == null)
				return false;

			return TxtValue.Equals(other.TxtValue, StringComparison.Ordinal);
		}

		public override bool Equals(object obj) => Equals(obj as TextValueEventArgs);

		public override int GetHashCode() => TxtValue?.GetHashCode() ?? 0;// RULE: Should include any additional properties from derived classes in the calculation.

		public override string ToString() => base.ToString() + (TxtValue != null ? " \"" + TxtValue + "\"" : " null");

		/// <summary>
		/// Shows an empty string for a null text, whereas ToString writes "null".
		/// </summary>
		public override string ToDisplayString() => TxtValue ?? string.Empty;

		public static readonly TextValueEventArgs EmptyString = new TextValueEventArgs(string.Empty);
	}
}
