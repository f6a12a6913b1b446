using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The arguments for a bus copy command.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class BusFeedCopyCmdValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The regularity of the route.
        /// </summary>
        public AssignerRegularity RoutingSourcePathRegularity => m_routingSourcePathRegularity;
        /// <summary>
        /// Protobuf member numbers 1 to 5 fix the wire layout; renumbering breaks peers built on
        /// the old layout.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private AssignerRegularity m_routingSourcePathRegularity;

        /// <summary>
        /// All regulars of the route's regularity.
        /// </summary>
        public IEnumerable<int> RoutingSourcePathRegulars => AssignerRegularityHelper.AllRegulars(RoutingSourcePathRegularity);

        /// <summary>
        /// Regularity of the copy source.
        /// </summary>
        public AssignerRegularity CopySourceBusRegularity => m_copySourceBusRegularity;
        [DataMember]
        [ProtoMember(2)]
        AssignerRegularity m_copySourceBusRegularity;
        
        /// <summary>
        /// The regular of the copy source.
        /// </summary>
        public int CopySourceBusRegular => m_copySourceBusRegular;
        [DataMember]
        [ProtoMember(3)]
        int m_copySourceBusRegular;
        
        /// <summary>
        /// The regularity of the copy destination.
        /// </summary>
        public AssignerRegularity CopyDestBusRegularity => m_copyDestBusRegularity;
        [DataMember]
        [ProtoMember(4)]
        AssignerRegularity m_copyDestBusRegularity;
        
        /// <summary>
        /// The regular of the copy destination.
        /// </summary>
        public int CopyDestBusRegular => m_copyDestBusRegular;
        [DataMember]
        [ProtoMember(5)]
        int m_copyDestBusRegular;
        
        /// <summary>
        /// The source and destination buses each need both a regularity and a regular. The route is
        /// given only by regularity, and its regulars are derived from it.
        /// </summary>
        public BusFeedCopyCmdValueEventArgs(
            AssignerRegularity routingSourcePathRegularity,
            AssignerRegularity copySourceBusRegularity, int copySourceBusRegular,
            AssignerRegularity copyDestBusRegularity, int copyDestBusRegular)
        {
            m_routingSourcePathRegularity = routingSourcePathRegularity;
            m_copySourceBusRegularity = copySourceBusRegularity;
            m_copySourceBusRegular = copySourceBusRegular;
            m_copyDestBusRegularity = copyDestBusRegularity;
            m_copyDestBusRegular = copyDestBusRegular;
        }

        // Default ctor
        public BusFeedCopyCmdValueEventArgs():base()
        {}
    }
}
