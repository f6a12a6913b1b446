/*
 * Extends an LED value event argument with an optional text that is shown instead of the base
 * display. ToDisplayString returns that text when it is set and the base display otherwise.
 * Equality needs the exact runtime type, an equal string and base equality. The hash XORs the
 * string hash, or 0 when the string is null, with the base hash.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(HostedPluginLedValueEventArgs))]
    public class CustomStringLedValueEventArgs : LedValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public readonly string DisplayString;


        /// <summary>
        /// The colours default to NotSet and go straight to the base constructor along with the
        /// status; displayString may be null.
        /// </summary>
        public CustomStringLedValueEventArgs(LedStatus ledStatus, string displayString, LedColourType mainColour = LedColourType.NotSet, LedColourType altColour = LedColourType.NotSet) :
            base(ledStatus, mainColour, altColour)
        {
            DisplayString = displayString;
        }

        public CustomStringLedValueEventArgs() { }


        public override string ToString()
        {
            return base.ToString() + " (" + ( DisplayString ?? "null" ) + ")";
        }

        public override string ToDisplayString()
        {
            return DisplayString ?? base.ToDisplayString();
        }

        public bool Equals(CustomStringLedValueEventArgs other)
        {
            if( other == null )
                return false;

            if( other.GetType() != GetType() )
                return false;

            // String == compares ordinally and treats two nulls as equal.
            if( DisplayString != other.DisplayString )
                return false;

            return base.Equals( other );
        }

        public override bool Equals(object obj)
        {
            if( obj == this )
                return true;
            return Equals(obj as CustomStringLedValueEventArgs);
        }

        public override int GetHashCode()
        {
            return ( DisplayString?.GetHashCode() ?? 0 ) ^ base.GetHashCode();
        }
    }
}
