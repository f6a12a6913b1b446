/*
 * Pairs a value string with a list of legends and renders them as the last legend, a space and
 * then the value. ToString and ToDisplayString return the same text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class ValueAndLegendsValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public IReadOnlyList<string> Legends { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string ValueString { get; private set; }

        public ValueAndLegendsValueEventArgs()
        {
        }

        public ValueAndLegendsValueEventArgs(IReadOnlyList<string> legends, string valueString)
        {
            Legends = legends;
            ValueString = valueString;
        }


        public override string ToString()
        {
            return ToDisplayString();
        }

        public override string ToDisplayString()
        {
            StringBuilder valueAndLegendsStringBuilder = new StringBuilder();
            // Only the last legend is used; Legends must be non-null and non-empty, since Last()
            // throws on an empty sequence. Example: legends ["Group", "Level"] with value "50"
            // give "Level 50".
            valueAndLegendsStringBuilder.Append(Legends.Last()).Append(" ");
            valueAndLegendsStringBuilder.Append(ValueString);
            return valueAndLegendsStringBuilder.ToString();
        }
    }
}
