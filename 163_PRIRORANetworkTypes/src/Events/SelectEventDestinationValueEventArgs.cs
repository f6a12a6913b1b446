/*
 * Command to select one destination of an event; it adds no data, so only its type, through its
 * protobuf tag or KnownType, tells it apart.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SelectEventDestinationValueEventArgs : EventDestinationCmdValueEventArgs
    {
        public SelectEventDestinationValueEventArgs(int eventUniqueId, int destinationUniqueId)
            : base(eventUniqueId, destinationUniqueId)
        {
        }

        public SelectEventDestinationValueEventArgs()
        {
        }
    }
}
