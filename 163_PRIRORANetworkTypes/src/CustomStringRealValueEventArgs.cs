/*
 * Extends a real value event with a display string that replaces the number when shown. The
 * parameterless constructor leaves the empty default, but the other constructor stores whatever it
 * is given, including null, which ToDisplayString then returns. Equality requires the same runtime
 * type, equal strings and base equality.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class CustomStringRealValueEventArgs : RealValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        public readonly string DisplayString = string.Empty;

        public CustomStringRealValueEventArgs(double realValue, string displayString) : base(realValue)
        {
            DisplayString = displayString;
        }

        public CustomStringRealValueEventArgs()
        {}

        public override string ToString()
        {
            return base.ToString() + " (" + DisplayString + ")";
        }

		public override string ToDisplayString()
		{
			// Unlike the LED variant, there is no fallback to the base text.
			return DisplayString;
		}

		public bool Equals(CustomStringRealValueEventArgs other)
		{
			if (other == null)
			{
				return false;
			}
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
			return Equals(obj as CustomStringRealValueEventArgs);
		}

		public override int GetHashCode()
		{
			return (DisplayString?.GetHashCode() ?? 0) ^ base.GetHashCode();
		}
    }
}
