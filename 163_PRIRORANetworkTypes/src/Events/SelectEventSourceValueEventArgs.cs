/*
 * Command to select one source of an event; it carries only the inherited event and source ids, so
 * its type alone identifies the command.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SelectEventSourceValueEventArgs : EventSourceCmdValueEventArgs
    {
        public SelectEventSourceValueEventArgs(int eventUniqueId, int sourceUniqueId)
            : base(eventUniqueId, sourceUniqueId)
        {
        }

        public SelectEventSourceValueEventArgs()
        {
        }
    }
}
