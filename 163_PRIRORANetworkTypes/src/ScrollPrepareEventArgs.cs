/*
 * A prepare command that carries the scroll-input marker and no extra data.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class ScrollPrepareEventArgs : PrepareEventArgs, IRequiresScrollInput
    {

    }
}
