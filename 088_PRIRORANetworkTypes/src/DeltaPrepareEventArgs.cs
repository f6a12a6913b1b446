/*
 * Adds no members; only its runtime type sets it apart from PrepareEventArgs.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class DeltaPrepareEventArgs : PrepareEventArgs
    {
    }
}
