/*
 * Names one effects rack slot as a regularity and a regular number: PerRackSlot with a rack slot
 * number, or NotSet with 0 when built empty. It can split that slot into rack and rack element
 * through EffectsRackMap.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    #region Class Declaration

    /*! Encapsulation of data required to reference an effect in the effects rack. 
        <h3>Revision History</h3>
        @htmlinclude AvailableEffectsRackBlocksValueEventArgs-revhist.html
    */
    [DataContract]
    [ProtoContract]
    public class EffectsRackSlotIdValueEventArgs : ValueEventArgs
    {
        #region Class Data

        [DataMember]
        [ProtoMember(1)]
        private readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember(2)]
        private readonly int m_regular;

        #endregion

        #region Properties

        public AssignerRegularity Regularity
        {
            get { return m_regularity; }
        }

        public int Regular
        {
            get { return m_regular; }
        }

        public EffectsRackSlotIdValueEventArgs(int rackSlot)
        {
            m_regularity = AssignerRegularity.PerRackSlot;
            m_regular = rackSlot;
        }

        #endregion

        #region Construction & Initialisation

        public EffectsRackSlotIdValueEventArgs()
        {
            m_regularity = AssignerRegularity.NotSet;
            m_regular = 0;
        }

        #endregion

        #region Public Instance Methods

        public void GetRackAndRackElement(out int rack, out int rackElement)
        {
            // The unset case returns 0 for both rack and element rather than decoding regular 0,
            // which EffectsRackMap's 1-based arithmetic would not turn into a (0, 0) pair.
            if (m_regularity == AssignerRegularity.NotSet)
            {
                rack = 0;
                rackElement = 0;
            }
            else
            {
                // Any regularity other than NotSet is decoded as a rack slot number; with a rack
                // count of 4, regular 10 gives rack 2, element 3.
                EffectsRackMap.GetRackAndRackElement(m_regular, out rack, out rackElement);
            }
        }

        /// <summary>
        /// ToString. 
        /// </summary>
        /// <returns>ToString.</returns>
        public override string ToString()
        {
            return base.ToString() + " " + m_regularity.ToString() + " " + m_regular.ToString();
        }
        #endregion
    }

    #endregion
}
