using System;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event args for the SoftKeyRenameFunctionSlot event in IClientServerCommsMessages
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SoftKeyRenameFunctionSlotValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Index selects the soft key slot and newName becomes its displayed name.
        /// </summary>
        public SoftKeyRenameFunctionSlotValueEventArgs(int index, string newName)
        {
            Index = index;
            Name = newName;
        }

        /// <summary>
        /// Parameterless constructor required by protobuf-net and DataContract deserialisation.
        /// </summary>
        public SoftKeyRenameFunctionSlotValueEventArgs()
        {
            // Must have a default empty constructor
        }

        /// <summary>
        /// Address of the soft key to update.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public int Index { get; set; }

        /// <summary>
        /// Proto member numbers are part of the wire format and must not change.
        /// </summary>
        [ProtoMember(2)]
        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Replaces the function assigned to one soft key slot.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class SoftKeyReplaceFunctionValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// reapplyFunctions tells the receiver whether to reapply functions after the replacement.
        /// </summary>
        public SoftKeyReplaceFunctionValueEventArgs(int index, MiscAssignerArgs.SoftKeyFunctionMenuItem item, bool reapplyFunctions)
        {
            Index = index;
            Item = item;
            ReapplyFunctions = reapplyFunctions;
        }

        /// <summary>
        /// Parameterless constructor required by protobuf-net and DataContract deserialisation.
        /// </summary>
        public SoftKeyReplaceFunctionValueEventArgs()
        {
            // Must have a default empty constructor
        }

        [ProtoMember(1)]
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public MiscAssignerArgs.SoftKeyFunctionMenuItem Item { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public bool ReapplyFunctions { get; set; }
    }
}
