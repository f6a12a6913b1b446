/*
 * Extends the string-list event value with the input validity of a labelled function, sent with
 * the labels. The strings are handed to the base class, and this class adds only the validity as
 * its serialized member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
// ReSharper disable FieldCanBeMadeReadOnly.Local

using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class FunctionLabelStringListValueEventArgs : StringListValueEventArgs
    {
        /// <summary>
        /// The string list is optional and defaults to null, which is passed straight to the base
        /// constructor.
        /// </summary>
        public FunctionLabelStringListValueEventArgs(InputValidity labelledFunctionInputValidity, List<string> stringListValue = null) : base(stringListValue)
        {
            this.LabelledFunctionInputValidity = labelledFunctionInputValidity;
        }

        public FunctionLabelStringListValueEventArgs() : base()
        { }

        [DataMember]
        [ProtoMember(1)]
        public InputValidity LabelledFunctionInputValidity { get; private set; }
    }
}
