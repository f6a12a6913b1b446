/*
 * Describes commands by a numeric id and a CommandType, and sends a list of them in one event
 * value.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NetworkCommons;
using ProtoBuf;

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
        /// The given list is stored by reference, so later changes by the caller show in the event;
        /// the parameterless constructor starts with an empty list.
        /// </summary>
        public ServerCommandInfoListValueEventArgs(List<CommandInfo> cmdInfos)
        {
            CommandInfoList = cmdInfos;
        }

        public ServerCommandInfoListValueEventArgs()
        {
            CommandInfoList = new List<CommandInfo>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<CommandInfo> CommandInfoList { get; set; }
    }
}
