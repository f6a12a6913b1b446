/*
 * Pairs a command id with its command type, and wraps a list of such pairs as an event-args
 * message for protobuf or data-contract serialization.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Project.Commands
{
    [DataContract]
    [ProtoContract]
    public class CommandInfo
    {
        public CommandInfo(int id, CommandType type)
        {
            CmdId = id;
            CmdType = type;
        }

        //for protobuf
        public CommandInfo()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public int CmdId { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public CommandType CmdType { get; set; }
    }

    [DataContract]
    [ProtoContract]
    public class ServerCommandInfoListValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Reports false because CommandInfoList is a settable list whose contents can change after
        /// construction.
        /// </summary>
        public override bool CanBeConsideredImmutable
        {
            get { return false; }
        }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, so later changes to that list show through
        /// this object.
        /// </summary>
        public ServerCommandInfoListValueEventArgs(List<CommandInfo> cmdInfos)
        {
            CommandInfoList = cmdInfos;
        }

        //for protobuf
        public ServerCommandInfoListValueEventArgs()
        {
            // An instance made this way starts with an empty list rather than null.
            CommandInfoList = new List<CommandInfo>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<CommandInfo> CommandInfoList { get; set; }
    }
}
