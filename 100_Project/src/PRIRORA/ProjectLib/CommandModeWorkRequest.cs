/*
 * Carries a new command mode in its own serialized field, not in InputData, and passes it to the
 * client as a command mode change notification when executed.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using System.Runtime.Serialization;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    public class CommandModeWorkRequest : ClientWorkRequest
    {
        /// <summary>
        /// Numbered within this subtype's own protobuf message, so it does not clash with the base
        /// class's member 1.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        private CommandMode m_newMode;

        public CommandModeWorkRequest(string proxyTagName, CommandMode newMode)
            : base(proxyTagName)
        {
            m_newMode = newMode;
            Description = $"Command mode change to {newMode} for {proxyTagName}";
        }

        // ReSharper disable once UnusedMember.Local
        private CommandModeWorkRequest()
        {
            // For protobuf-net
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            client.NotifyCommandModeChange(m_newMode);
        }
    }
}
