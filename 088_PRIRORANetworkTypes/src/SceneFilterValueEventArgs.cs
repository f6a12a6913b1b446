/*
 * Holds the scene store and recall flag tables, a list of hidden automation sections and a refresh
 * flag, for transport through protobuf-net and DataContract. Both tables are three-level
 * dictionaries. The public constructor stores the given references unchanged and the properties
 * return them, so the event shares state with whoever built it. ToString summarises only top-level
 * counts and tolerates null members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    // Holds updated 'store' and 'recall' filter flags as [regularity][autoSection][regular#]
    [ProtoContract]
    [DataContract]
    public class SceneFilterValueEventArgs : ValueEventArgs
    {
        #region Private Fields

        [DataMember]
        [ProtoMember(1)]
        private Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> m_store;

        [DataMember]
        [ProtoMember(2)]
        private Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> m_recall;

        /// <summary>
        /// The private constructor does not set this, so it can be null; ToString checks for that
        /// case.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        private List<AutoSection> m_hiddenSections;

        [DataMember]
        [ProtoMember(4)]
        private bool m_refreshDataTable;

        #endregion

        public override bool CanBeConsideredImmutable => false;

        #region Constructors / Destructors

        /// <summary>
        /// Serialiser constructor: store and recall start empty, hidden sections stay null and the
        /// refresh flag is false.
        /// </summary>
        private SceneFilterValueEventArgs()
        {
            m_store = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>();
            m_recall = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>>();
        }

        public SceneFilterValueEventArgs(
            Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> store,
            Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> recall,
            List<AutoSection> hiddenSections,
            bool refreshDataTable)
        {
            // The public constructor accepts null tables as given, which is why ToString tests
            // each field.
            m_store = store;
            m_recall = recall;
            m_hiddenSections = hiddenSections;
            m_refreshDataTable = refreshDataTable;
        }

        #endregion

        #region Public Properties

        public Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> Store => m_store;

        public Dictionary<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> Recall => m_recall;

        public List<AutoSection> HiddenSections => m_hiddenSections;

        public bool RefreshDataTable => m_refreshDataTable;

        #endregion

        /// <summary>
        /// Appends only top-level counts. For example, a store table with two regularities and a
        /// null hidden list gives " Store dict count 2" and later " Hidden sections NULL."; entries
        /// nested under sections and indices are not counted.
        /// </summary>
        public override string ToString()
        {
            var strBuilder = new StringBuilder(base.ToString());

            if (m_store != null)
            {
                strBuilder.Append(" Store dict count ").Append(m_store.Count);
            }
            else
            {
                strBuilder.Append(" Store dict NULL!");
            }

            if (m_recall != null)
            {
                strBuilder.Append(" Recall dict count ").Append(m_recall.Count);
            }
            else
            {
                strBuilder.Append(" Recall dict NULL!");
            }

            if (m_hiddenSections != null)
            {
                strBuilder.Append(" Hidden sections ").Append(m_hiddenSections.Count);
            }
            else
            {
                strBuilder.Append(" Hidden sections NULL.");
            }

            // Append(bool) writes True or False.
            strBuilder.Append(" Refresh Data Table - ").Append(m_refreshDataTable);

            return strBuilder.ToString();
        }
    }
}
