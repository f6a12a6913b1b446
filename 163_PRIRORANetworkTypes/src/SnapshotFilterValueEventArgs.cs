/*
 * Carries a full snapshot of the store and recall filters as two nested maps, from regularity to
 * section to a flag. The maps are handed in and returned by reference, and ToString only reports
 * their sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract(), DataContract]
    public class SnapshotFilterValueEventArgs : ValueEventArgs
    {
        #region Members
        [ProtoMember(1), DataMember]
        private Dictionary<AssignerRegularity, Dictionary<AutoSection, Boolean>> m_store;
        [ProtoMember(2), DataMember]
        private Dictionary<AssignerRegularity, Dictionary<AutoSection, Boolean>> m_recall;
        #endregion

        #region Construction
        /// <summary>
        /// Either map may be null here. Nothing is copied, so later changes by the caller show in
        /// this message.
        /// </summary>
        public SnapshotFilterValueEventArgs ( Dictionary<AssignerRegularity, Dictionary<AutoSection, Boolean>> store,
                                              Dictionary<AssignerRegularity, Dictionary<AutoSection, Boolean>> recall )
        {
            m_store = store;
            m_recall = recall;
        }

        /// <summary>
        /// Starts with two empty outer maps rather than null.
        /// </summary>
        public SnapshotFilterValueEventArgs ()
        {
            m_store = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Boolean>>();
            m_recall = new Dictionary<AssignerRegularity, Dictionary<AutoSection, Boolean>>();
        }
        #endregion

        #region Properties
        public Dictionary<AssignerRegularity, Dictionary<AutoSection, Boolean>> Store { get { return this.m_store; } }
        public Dictionary<AssignerRegularity, Dictionary<AutoSection, Boolean>> Recall { get { return this.m_recall; } }
        #endregion

        #region Overrides
        /// <summary>
        /// The counts are of the outer map only, so one regularity holding five sections reads as
        /// count 1. A null map is written as NULL! instead of throwing.
        /// </summary>
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder( base.ToString() );
            if ( m_store != null )
            {
                builder.Append( " Store dict count " ).Append( m_store.Count );
            }
            else
            {
                builder.Append( " Store dict NULL!" );
            }
            if ( m_recall != null )
            {
                builder.Append( " Recall dict count " ).Append( m_recall.Count );
            }
            else
            {
                builder.Append( " Recall dict NULL!" );
            }
            return builder.ToString();
        }
        #endregion
    }
}
