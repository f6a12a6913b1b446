/*
 * Extends StringListValueEventArgs with one InputValidity value, stored as protobuf field 1 and as
 * a data member, next to the string list the base class holds.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract, ProtoContract]
    public class FunctionLabelStringListValueEventArgs : StringListValueEventArgs
    {

        public FunctionLabelStringListValueEventArgs(InputValidity labelledFunctionInputValidity,
                                                     List<string> stringListValue = null)
            : base(stringListValue)
        {
            LabelledFunctionInputValidity = labelledFunctionInputValidity;
        }

        public FunctionLabelStringListValueEventArgs()
        {
            //Deserialisation
        }

        /// <summary>
        /// The private setter means the value is set only by the constructor or by deserialisation.
        /// </summary>
        [ProtoMember(1), DataMember]
        public InputValidity LabelledFunctionInputValidity { get; private set; }
    }
}
