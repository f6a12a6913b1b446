/*
 * Defines event-argument payloads built on ValueEventArgs and usable with DataContractSerializer
 * and protobuf-net. One reports the project path, save status, whether a save or load is running
 * and the current command. The other carries only the current command.
 */
using PRIRORA.UtilsLib;
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class ProjectStatusEventArgs : ValueEventArgs
    {
        /// <summary>
        /// SaveOrLoadInProgress and Command keep their default values here and must be set
        /// separately.
        /// </summary>
        public ProjectStatusEventArgs(string projectPath, SaveStatus saved) : base()
        {
            CurrentPath = projectPath;
            CurrentSaveStatus = saved;
        }
        public ProjectStatusEventArgs() : base() { }

        [DataMember]
        [ProtoMember(1)]
        public string CurrentPath { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public SaveStatus CurrentSaveStatus { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public bool SaveOrLoadInProgress { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public CurrentCommand Command { get; set; }

        public override string ToString()
        {
            // Appends the path, status and save/load flag to the base text. Command is not
            // included.
            return base.ToString() + String.Format(" Path={0} status={1} SaveOrLoad={2}", CurrentPath, CurrentSaveStatus, SaveOrLoadInProgress);
        }
    }
    [DataContract]
    [ProtoContract]
    public class ServerCommandStateEventArgs : ValueEventArgs
    {
        public ServerCommandStateEventArgs() { }
        /// <summary>
        /// Copies only Command. The ValueEventArgs base gets whatever its parameterless constructor
        /// sets.
        /// </summary>
        public ServerCommandStateEventArgs(ServerCommandStateEventArgs other)
        {
            Command = other.Command;
        }

        [ProtoMember(1)]
        [DataMember]
        public CurrentCommand Command { get; set; }

        public override string ToString()
        {
            return "CurCmd=" + Command;
        }
    }
}
