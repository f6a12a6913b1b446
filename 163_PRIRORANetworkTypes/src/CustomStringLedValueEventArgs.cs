/*
 * Extends an LED value event with an optional display string, serialised as protobuf member 1 and
 * as a data member. ToDisplayString prefers that string and otherwise uses the base text, while
 * equality and hashing combine it with the base class's result.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class CustomStringLedValueEventArgs : LedValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        public readonly string DisplayString;

        public CustomStringLedValueEventArgs(LedStatus ledStatus, string displayString, LedColourType mainColour = LedColourType.NotSet, LedColourType altColour = LedColourType.NotSet) : base(ledStatus, mainColour, altColour)
        {
            DisplayString = displayString;
        }

        public CustomStringLedValueEventArgs()
        {}

        public override string ToString()
        {
            // A null string is written as the word null.
            return base.ToString() + " (" + ((DisplayString!=null) ? DisplayString : "null") + ")";
        }

		public override string ToDisplayString()
		{
			return DisplayString ?? base.ToDisplayString();
		}

		public bool Equals(CustomStringLedValueEventArgs other)
		{
			if (other == null)
			{
				return false;
			}
			// Requires the exact same runtime type, so an instance of a subclass never equals one
			// of this class, even with equal fields.
			if (other.GetType() != GetType())
			{
				return false;
			}
			return DisplayString == other.DisplayString && base.Equals(other);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, this))
			{
				return true;
			}
			return Equals(obj as CustomStringLedValueEventArgs);
		}

		public override int GetHashCode()
		{
			// A null string hashes as 0.
			return (DisplayString?.GetHashCode() ?? 0) ^ base.GetHashCode();
		}
    }
}
