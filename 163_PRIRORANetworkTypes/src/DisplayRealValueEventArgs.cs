/*
 * Carries a real value together with a separate effective value, serialised as protobuf member 1.
 * ToString appends the effective value in brackets, and equality requires the same runtime type,
 * equal effective values and base equality.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[DataContract]
	public class DisplayRealValueEventArgs : RealValueEventArgs
	{
		[ProtoMember(1)]
		[DataMember]
		public readonly double EffectiveValue;

		public DisplayRealValueEventArgs(double realValue, double effectiveValue)
			: base(realValue)
		{
			EffectiveValue = effectiveValue;
		}

		public DisplayRealValueEventArgs() : base() { }

		public override string ToString()
		{
			return base.ToString() + " (" + EffectiveValue + ")";
		}

		public bool Equals(DisplayRealValueEventArgs other)
		{
			if (other == null)
			{
				return false;
			}
			if (other.GetType() != GetType())
			{
				return false;
			}
			// double.Equals treats two NaN values as equal, unlike the == operator, which keeps
			// Equals consistent with GetHashCode.
			return EffectiveValue.Equals(other.EffectiveValue) && base.Equals(other);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this))
			{
				return true;
			}
			return Equals(obj as DisplayRealValueEventArgs);
		}

		public override int GetHashCode()
		{
			// double.GetHashCode is consistent with double.Equals and accepts NaN and
			// values outside the int range.
			return EffectiveValue.GetHashCode() ^ base.GetHashCode();
		}
	}
}
