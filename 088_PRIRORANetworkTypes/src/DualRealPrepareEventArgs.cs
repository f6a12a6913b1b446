/*
 * Combines two independent sets of real prepare arguments. The parameterless constructor creates
 * both empty, the setters can replace them, and they are serialized as members 1 and 2.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class DualRealPrepareEventArgs : RealPrepareEventArgs
    {
        public DualRealPrepareEventArgs()
        {
            FirstPrepareArgs = new RealPrepareEventArgs();
            SecondPrepareArgs = new RealPrepareEventArgs();
        }

        [DataMember]
        [ProtoMember(1)]
        public RealPrepareEventArgs FirstPrepareArgs { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public RealPrepareEventArgs SecondPrepareArgs { get; set; }
    }
}
