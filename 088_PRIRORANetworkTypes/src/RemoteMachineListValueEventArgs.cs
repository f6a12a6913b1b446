/*
 * Event payload carrying a list of remote machine records, which may mix client and server
 * subtypes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class RemoteMachineListValueEventArgs : ValueEventArgs
    {
        public override bool CanBeConsideredImmutable
        {
            get { return false; }  // could be, but the payload is not.
        }

        /// <summary>
        /// Keeps the caller's list itself, while the parameterless constructor starts with a new
        /// empty list.
        /// </summary>
        public RemoteMachineListValueEventArgs(List<RemoteMachineData> machineDataList)
        {
            MachineDataList = machineDataList;
        }

        public RemoteMachineListValueEventArgs()
        {
            MachineDataList = new List<RemoteMachineData>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<RemoteMachineData> MachineDataList { get; set; }
    }
}
