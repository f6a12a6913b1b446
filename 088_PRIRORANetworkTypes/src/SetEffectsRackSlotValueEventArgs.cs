using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    #region Class Declaration

    /*! Encapsulation of all data required to convey effects rack slot setting
        details within the GenericExtra remote control protocol. ValueEventArgs-
        derived classes which may be sent across the RENSAVIA GPNET transport layer must 
        exhibit the following characteristics:</p>
        @code
        [DataContract]
        [ProtoContract]
        @endcode
        @copydetails NetworkTypes::ValueEventArgs
        <h3>Revision History</h3>
        @htmlinclude AvailableEffectsRackBlocksValueEventArgs-revhist.html
    */
    [DataContract]
    [ProtoContract]
    public class SetEffectsRackSlotValueEventArgs : ValueEventArgs
    {
        #region Non-constant Static Data

        #endregion

        #region Constant & Readonly Class Data

        /// <summary>
        /// The proto tags 1 to 4 fix the wire layout shared with the receiving side. Keep them
        /// stable when adding fields.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly EffectsRackType m_effectsRackType;

        /// <summary>
        /// Set only by the constructor or deserialisation. Zero is the value after the
        /// parameterless constructor.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private readonly int m_numSlaves;

        [DataMember]
        [ProtoMember(3)]
        private readonly int m_numLegsPerSlave;
        
        [DataMember]
        [ProtoMember(4)]
        private readonly FormatId m_formatId;

        #endregion

        #region Volatile Class Data
        #endregion

        #region Properties

        public EffectsRackType EffectsRackType
        {
            get { return m_effectsRackType; }
        }

        public int NumSlaves
        {
            get { return m_numSlaves; }
        }

        public int NumLegsPerSlave
        {
            get { return m_numLegsPerSlave; }
        }
        
        public FormatId FormatId
        {
            get { return m_formatId; }
        }

        #endregion

        #region Construction & Initialisation

        /// <summary>
        /// The arguments are stored without checks. Any range limits for slaves and legs come from
        /// the per-type data, not from this message.
        /// </summary>
        public SetEffectsRackSlotValueEventArgs(EffectsRackType effectsRackType, int numSlaves, int numLegsPerSlave, FormatId formatId)
        {
            m_effectsRackType = effectsRackType;
            m_numSlaves = numSlaves;
            m_numLegsPerSlave = numLegsPerSlave;
            m_formatId  = formatId;
        }

        public SetEffectsRackSlotValueEventArgs()
        {
        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// ToString. 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the type and slave count appear in the text. The legs-per-slave and format
            // fields are left out.
            return base.ToString() + " " + m_effectsRackType.ToString() + " " + m_numSlaves.ToString();
        }

        #endregion
    }

    #endregion
}
