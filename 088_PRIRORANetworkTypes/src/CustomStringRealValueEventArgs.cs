/*
 * Extends a real value event argument with preformatted display text and an optional units suffix.
 * ToDisplayString joins the two with no separator, so "12.5" and "dB" give "12.5dB".
 * ToDisplayStringWithoutUnits returns the text alone, and ToString brackets each part. Equality
 * needs the exact runtime type, equal strings and base equality.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class CustomStringRealValueEventArgs : RealValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public readonly string DisplayString = string.Empty;

        [DataMember]
        [ProtoMember(2)]
        public readonly string UnitsString = string.Empty;


        /// <summary>
        /// UnitsString is forced non-null here so the Length checks below never see null;
        /// displayString is stored as given and may be null.
        /// </summary>
        public CustomStringRealValueEventArgs(double realValue, string displayString, string unitsString = null) : base(realValue)
        {
            DisplayString = displayString;
            UnitsString = unitsString ?? string.Empty;
        }

        public CustomStringRealValueEventArgs() { }


        public override string ToString()
        {
            string result = base.ToString() + " (" + DisplayString + ")";

            // Empty units are left out, so ToString then shows only the value and the display
            // text.
            if( UnitsString.Length > 0 )
                result += " (" + UnitsString + ")";

            return result;
        }

        public override string ToDisplayString()
        {
            string result = DisplayString;

            // A null DisplayString concatenated with the units yields just the units.
            if( UnitsString.Length > 0 )
                result += UnitsString;

            return result;
        }

        public string ToDisplayStringWithoutUnits()
        {
            return DisplayString;
        }

        public bool Equals(CustomStringRealValueEventArgs other)
        {
            if( other == null )
                return false;

            if( other.GetType() != GetType() )
                return false;

            if( DisplayString != other.DisplayString )
                return false;

            if( UnitsString != other.UnitsString )
                return false;

            return base.Equals( other );
        }

        public override bool Equals(object obj)
        {
            if( obj == this )
                return true;
            return Equals(obj as CustomStringRealValueEventArgs);
        }

        public override int GetHashCode()
        {
            // A null DisplayString, which Equals allows, hashes as empty.
            return (DisplayString ?? string.Empty).GetHashCode() ^ UnitsString.GetHashCode() ^ base.GetHashCode();
        }
    }
}
