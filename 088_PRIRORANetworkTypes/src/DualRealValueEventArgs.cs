/*
 * Carries two real values while itself presenting a third, selected one.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class DualRealValueEventArgs : RealValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public readonly RealValueEventArgs FirstArgs;

        [DataMember]
        [ProtoMember(2)]
        public readonly RealValueEventArgs SecondArgs;

        public DualRealValueEventArgs()
        {
        }

        /// <summary>
        /// Copies only the value and surface id of selectedArgs into the base and keeps no
        /// reference to it; firstArgs and secondArgs are stored by reference.
        /// </summary>
        public DualRealValueEventArgs(RealValueEventArgs selectedArgs, RealValueEventArgs firstArgs, RealValueEventArgs secondArgs )
            : base ( selectedArgs.RealValue, selectedArgs.SurfaceId )
        {
            FirstArgs = firstArgs;
            SecondArgs = secondArgs;
        }
    }
}
