/*
 * Carries a layer id, a BayRegular value and a list of RegularAndRegularity entries. Clone
 * rebuilds that list with new entry objects, so the copy shares neither the list nor its entries
 * with the original.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract] 
    public class TileLayerEventArgs : ValueEventArgs
    {
        public TileLayerEventArgs(string layerId, int bayRegular, List<RegularAndRegularity> regulars)
        {
            LayerId = layerId;
            BayRegular = bayRegular;
            Regulars = regulars;
        }

        /// <summary>
        /// An empty list here lets Clone size and walk Regulars even when nothing was passed in.
        /// </summary>
        public TileLayerEventArgs()
        {
            Regulars = new List<RegularAndRegularity>();
        }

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

        [ProtoMember(3)]
        [DataMember]
        public int BayRegular { get; set; }

        private List<RegularAndRegularity> m_regulars;

        public override object Clone()
        {
            var result = base.Clone() as TileLayerEventArgs;

            result.Regulars = new List<RegularAndRegularity>(Regulars.Count);
            // Each entry is rebuilt by passing Regularity first and Regular second to the
            // constructor, so the clone's entries are new objects rather than references to this
            // instance's ones.
            Regulars.ForEach(x => result.Regulars.Add(new RegularAndRegularity(x.Regularity, x.Regular)));

            return result;
        }
    }
}
