/*
 * Carries what one effects rack slot holds: the effect type, its DSP usage percentage, element
 * counts, a master regularity and regular, a slave regularity with a list of regulars, a format
 * name and per-element labels. Every field is readonly and set only by a constructor, and the
 * DataMember and ProtoMember attributes let both DataContract and protobuf serialization fill
 * them. ToString reports just the type and the master regular.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    #region Class Declaration

    /*! Encapsulation of all data required to convey effects rack slot content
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
    public class EffectsRackSlotContentValueEventArgs : ValueEventArgs
    {
        #region Class Data

        /// <summary>
        /// The ProtoMember numbers are the protobuf field tags on the wire, so they must stay
        /// stable for peers to read each other's messages, and a new field needs a new unused
        /// number.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly EffectsRackType m_effectsRackType;

        /// <summary>
        /// Tag 2 on the wire but the eighth constructor parameter, so take care matching arguments
        /// to fields.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private readonly double m_percentageDspUsage;

        [DataMember]
        [ProtoMember(3)]
        private readonly int m_numElements;
        
        [DataMember]
        [ProtoMember(4)]
        private readonly int m_numSecondaryInputElements;

        [DataMember]
        [ProtoMember(5)]
        private readonly AssignerRegularity m_masterRegularity;

        [DataMember]
        [ProtoMember(6)]
        private readonly int m_masterRegular;

        [DataMember]
        [ProtoMember(7)]
        private readonly AssignerRegularity m_slaveRegularity;

        [DataMember]
        [ProtoMember(8)]
        private readonly List<int> m_slaveRegulars;

        [DataMember]
        [ProtoMember(9)]
        private readonly String m_formatName;

        [DataMember]
        [ProtoMember(10)]
        private readonly String[] m_elementComponentLabels;
        #endregion

        #region Properties

        public EffectsRackType EffectsRackType
        {
            get { return m_effectsRackType; }
        }

        public double PercentageDspUsage
        {
            get { return m_percentageDspUsage; }
        }

        public int NumElements
        {
            get { return m_numElements; }
        }

        public int NumSecondaryInputElements
        {
            get { return m_numSecondaryInputElements; }
        }
        
        public AssignerRegularity MasterRegularity
        {
            get { return m_masterRegularity; }
        }

        public int MasterRegular
        {
            get { return m_masterRegular; }
        }

        public AssignerRegularity SlaveRegularity
        {
            get { return m_slaveRegularity; }
        }

        public List<int> SlaveRegulars
        {
            get { return m_slaveRegulars; }
        }
        
        public String FormatName
        {
            get { return m_formatName; }
        }
        
        public String[] ElementComponentLabels
        {
            get { return m_elementComponentLabels; }
        }
        
        /// <summary>
        /// Parameter order differs from field and tag order, with percentageDspUsage coming after
        /// slaveRegulars; no argument is checked, so a null list or array is stored as given.
        /// </summary>
        public EffectsRackSlotContentValueEventArgs(EffectsRackType effectsRackType,
                                                    int numElements,
                                                    int numSecondaryInputElements,
                                                    AssignerRegularity masterRegularity,
                                                    int masterRegular,
                                                    AssignerRegularity slaveRegularity,
                                                    List<int> slaveRegulars,
                                                    double percentageDspUsage,
                                                    String formatName,
                                                    String[] elementComponentLabels)
        {
            m_effectsRackType = effectsRackType;
            m_numElements = numElements;
            m_numSecondaryInputElements = numSecondaryInputElements;
            m_masterRegularity = masterRegularity;
            m_masterRegular = masterRegular;
            m_slaveRegularity = slaveRegularity;
            // The caller's list is stored itself, not a copy, so changes made to it after
            // construction show through SlaveRegulars; the same holds for the labels array.
            m_slaveRegulars = slaveRegulars;
            m_percentageDspUsage = percentageDspUsage;
            m_formatName = formatName;
            m_elementComponentLabels = elementComponentLabels;
        }

        #endregion

        #region Construction & Initialisation

        public EffectsRackSlotContentValueEventArgs()
        {
            // Scalar fields keep their defaults, but the list and array start empty, so code
            // reading an instance made this way can iterate SlaveRegulars and
            // ElementComponentLabels without null checks.
            m_slaveRegulars = new List<int>();
            m_elementComponentLabels = Array.Empty<String>();
        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// ToString. 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Appends the effect type name and the master regular to the base text,
            // space-separated; the slave list, format and labels are not shown.
            return base.ToString() + " " + m_effectsRackType.ToString() + " " + m_masterRegular.ToString();
        }

        #endregion
    }

    #endregion
}
