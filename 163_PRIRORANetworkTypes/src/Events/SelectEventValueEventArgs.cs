/*
 * Command to select an event by its unique id; it adds no fields, so the subtype itself is the
 * message.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SelectEventValueEventArgs : EventCmdValueEventArgs
    {
        public SelectEventValueEventArgs(int uniqueId)
            : base(uniqueId)
        {
        }

        public SelectEventValueEventArgs()
        {
        }
    }
}
