/*
 * Carries one GpioCollection as a serialisable ValueEventArgs. The read-only property means the
 * value comes only from the constructor or from deserialisation.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class GpioCollectionValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        GpioCollection m_gpioCollection;

        public GpioCollectionValueEventArgs(GpioCollection states)
        {
            m_gpioCollection = states;
        }

        public GpioCollectionValueEventArgs()
        {
            //Deserialisation
        }

        public GpioCollection GpioCollection
        {
            get { return m_gpioCollection; }
        }
    }
}
