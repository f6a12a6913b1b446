#region Using Directives

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes
{
    #region Class Declaration

    /*! Encapsulation of all data required to convey the 'DSP Used%' and spare 
        percentage usage for the DREAM Home Effects Rack within the GenericExtra remote 
        control protocol. ValueEventArgs-derived classes which may be sent across
        the RENSAVIA GPNET transport layer must exhibit the following characteristics:</p>
        @code
        [DataContract]
        [ProtoContract]
        @endcode
        @copydetails NetworkTypes::ValueEventArgs
        <h3>Revision History</h3>
        @htmlinclude EffectsRackDspUsageValueEventArgs-revhist.html
    */
    [DataContract]
    [ProtoContract]
    public class EffectsRackDspUsageValueEventArgs : ValueEventArgs
    {
        #region Non-constant Static Data

        #endregion

        #region Constant & Readonly Class Data

        /*!
            Usage percentage indicating DSP usage.
        */
        [DataMember]
        [ProtoMember(1)]
        private readonly double m_percentageDspUsed;

        /*!
            Usage percentage indicating DSP spare batch usage.
        */
        [DataMember]
        [ProtoMember(2)]
        private readonly double m_percentageDspBatchSpare;

        #endregion

        #region Volatile Class Data
        #endregion

        #region Properties

        /*!
            The usage percentage indicating DSP usage.
        */
        public double PercentageDspUsed
        {
            get { return m_percentageDspUsed; }
        }

        /*!
            The usage percentage indicating DSP spare batch usage.
        */
        public double PercentageDspBatchSpare
        {
            get { return m_percentageDspBatchSpare; }
        }

        /// <summary>
        /// This is overall usage minus the spare-batch share. For example, 40 used with 15 spare
        /// gives 25 percent taken by slots. It can go negative if the spare value is larger than
        /// the used value.
        /// </summary>
        public double PercentageDspUsedBySlots
        {
            get { return m_percentageDspUsed - m_percentageDspBatchSpare; }
        }
        #endregion

        #region Construction & Initialisation

        public EffectsRackDspUsageValueEventArgs(double percentageDspUsed,
                                                 double percentageDspBatchSpare)
        {
            m_percentageDspUsed        = percentageDspUsed;
            m_percentageDspBatchSpare  = percentageDspBatchSpare;
        }

        /// <summary>
        /// The serializers use this form. Until deserialisation fills the fields, both percentages
        /// are zero.
        /// </summary>
        public EffectsRackDspUsageValueEventArgs()
        {
        }

        #endregion

        #region Public Instance Methods

        #endregion
    }

    #endregion
}
