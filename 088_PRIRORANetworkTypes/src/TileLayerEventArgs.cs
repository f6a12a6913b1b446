/*
 * Carries a layer id, a bay regular and a list of RegularAndRegularity pairs. The list is mutable,
 * so the type reports itself as not immutable, and Clone copies both the list and each pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Class for transporting tile layer information.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class TileLayerEventArgs : ValueEventArgs
    {
        private List<RegularAndRegularity> m_regulars;

        public override bool CanBeConsideredImmutable => false;

        [DataMember]
        [ProtoMember(1)]
        public string LayerId { get; set; }
        [DataMember]
        [ProtoMember(2)]
        public List<RegularAndRegularity> Regulars
        {
            get { return m_regulars; }
            set { m_regulars = value; }
        }
        [DataMember]
        [ProtoMember(3)]
        public int BayRegular { get; set; }

        /// <summary>
        /// The list is kept by reference, not copied. Null is accepted here, but Clone then fails.
        /// </summary>
        public TileLayerEventArgs(string layerId, int bayRegular, List<RegularAndRegularity> regulars)
        {
            LayerId = layerId;
            BayRegular = bayRegular;
            Regulars = regulars;
        }

        public TileLayerEventArgs()
        {
            // Starts with an empty list, so Clone works on an instance that was never populated.
            Regulars = new List<RegularAndRegularity>();
        }

        /// <summary>
        /// Unlike LayerCueEventArgs, each entry is rebuilt, so the clone shares no
        /// RegularAndRegularity instances with the original. All other members come from
        /// base.Clone.
        /// </summary>
        public override object Clone()
        {
            object res = base.Clone();
            TileLayerEventArgs result = res as TileLayerEventArgs;
            result.Regulars = new List<RegularAndRegularity>(Regulars.Count);
            Regulars.ForEach(x =>
            {
                // The constructor takes the Regularity first and the Regular second.
                result.Regulars.Add(new RegularAndRegularity(x.Regularity, x.Regular));
            });
            return result;
        }
    }
}
