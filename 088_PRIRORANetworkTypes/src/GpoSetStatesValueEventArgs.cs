/*
 * Carries a request to set GPO states on one GPIO port: the port's unique id and the collection of
 * states to apply. Both are set once through the constructor, and ToString prints them for logs.
 */
using PRIRORA.NetworkTypes.GpioLib;
using System.Runtime.Serialization;

using ProtoBuf;
namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class GpoSetStatesValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_gpioPortUid;

        [DataMember]
        [ProtoMember(2)]
        private GpoCollection m_gpoCollection;
        /// <summary>
        /// Reports false, because the GPO collection is exposed by reference and can be changed
        /// after sending.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        //Constructors
        public GpoSetStatesValueEventArgs(int gpioPortUid, GpoCollection gpoCollection)
        {
            this.m_gpioPortUid = gpioPortUid;
            this.m_gpoCollection = gpoCollection;
        }
        /// <summary>
        /// Leaves the id at 0 and the collection null until a serializer fills them.
        /// </summary>
        public GpoSetStatesValueEventArgs() : base()
        { }
        //Getters
        public int GpioPortUid
        { get { return m_gpioPortUid; } }
        public GpoCollection GpoCollection
        { get { return m_gpoCollection; } }

        public override string ToString()
        {
            // A null collection appends nothing, so port 7 with no collection ends in "Port Uid:7
            // GPO Collection:".
            return base.ToString() + " "
                   + "Port Uid:" + this.m_gpioPortUid.ToString() + " "
                   + "GPO Collection:" + (this.m_gpoCollection != null ? this.m_gpoCollection.ToString() : null);
                                   
        }
    }
}
