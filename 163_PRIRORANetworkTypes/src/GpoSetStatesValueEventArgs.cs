/*
 * Carries a GPIO port uid together with the GpoCollection for that port as a serialisable
 * ValueEventArgs, in protobuf fields 1 and 2. Both values are fixed once the object is constructed
 * or deserialised, since neither has a setter.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class GpoSetStatesValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        int m_gpioPortUid;

        [ProtoMember(2), DataMember]
        GpoCollection m_gpoCollection;

        public GpoSetStatesValueEventArgs(int gpioPortUid, GpoCollection gpoCollection)
        {
            m_gpioPortUid = gpioPortUid;
            m_gpoCollection = gpoCollection;
        }

        public GpoSetStatesValueEventArgs()
        {
            //Deserialisation
        }

        public int GpioPortUid
        {
            get { return m_gpioPortUid; }
        }

        public GpoCollection GpoCollection
        {
            get { return m_gpoCollection; }
        }

        /// <summary>
        /// For example, port uid 5 gives the base text followed by " Port Uid:5 GPO Collection:"
        /// and the collection's own ToString text.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " Port Uid:" + m_gpioPortUid + " GPO Collection:" + m_gpoCollection;
        }
    }
}
