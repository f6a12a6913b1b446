using System;

namespace SolteRen.ConMon
{
    /// <summary>
    /// One level of a level-meter value
    /// </summary>
    public struct MeterValue
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="valueDecibels">Value of level meter</param>
        /// <param name="overloadFlag">Flag that indicates if overload happens</param>
        public MeterValue(Single valueDecibels, Boolean overloadFlag)
        {
            this.m_valueDecibels = valueDecibels;
            this.m_overloadFlag = overloadFlag;
        }

        private Single m_valueDecibels;
        private Boolean m_overloadFlag;

        /// <summary>
        /// Value of the meter
        /// </summary>
        public Single ValueDecibels
        {
            get { return m_valueDecibels; }
        }

        /// <summary>
        /// Over load flag of the meter value
        /// </summary>
        public Boolean OverloadFlag
        {
            get { return m_overloadFlag; }
        }
    }

    /// <summary>
    /// Metering Rx Message
    /// </summary>
    public partial class MeteringRxMessage : RxMessage
    {
        private UInt16 m_numTxChannels;
        private UInt16 m_numRxChannels;
        private unsafe byte* m_txPeaks;
        private unsafe byte* m_rxPeaks;

        /// <summary>
        /// Reads the channel counts and the native peak buffers of a metering message; a message
        /// that does not parse holds no channels.
        /// </summary>
        internal unsafe MeteringRxMessage(conmon_message_head* head, conmon_message_body_t* body)
            : base(head, body)
        {
            byte version;
            UInt16 numTxChannels;
            UInt16 numRxChannels;
            if (Module1.conmon_metering_message_parse(body, &version, &numTxChannels, &numRxChannels) != 0)
            {
                numTxChannels = 0;
                numRxChannels = 0;
            }

            m_numTxChannels = numTxChannels;
            m_numRxChannels = numRxChannels;
            m_txPeaks = Module1.conmon_metering_message_get_peaks_const(body, (UInt16)ChannelDirection.TX);
            m_rxPeaks = Module1.conmon_metering_message_get_peaks_const(body, (UInt16)ChannelDirection.RX);
        }

        /// <summary>
        /// One meter value per peak byte.
        /// </summary>
        private unsafe MeterValue[] BuildArrayOfValues(byte* peaks, UInt16 count)
        {
            MeterValue[] values = new MeterValue[count];
            for (int i = 0; i < count; ++i)
            {
                values[i] = ConvertPeakToDecibels(peaks[i]);
            }
            return values;
        }

        /// <summary>
        /// The peak byte codes 0 as overload at 0 dB, 254 as the floor of -126 dB, and 1 to 253 in
        /// 0.5 dB steps downward from 0 dB.
        /// </summary>
        internal static MeterValue ConvertPeakToDecibels(Int32 peak)
        {
            if (peak == 0)
                return new MeterValue(0.0F, true);
            else if (peak == 254)
                return new MeterValue(-126.0F, false);
            else
            {
                // Only the low byte is used, so a peak of 256 + 11 is read as 11.
                byte peakByte = unchecked((byte)peak);
                // For example, a peak of 11 gives -(10 × 0.5) = -5 dB, and 253 gives -126 dB; 255
                // falls through to 0 dB with no overload flag.
                return new MeterValue(peakByte >= 1 && peakByte <= 253
                    ? -((peakByte - 1) * 0.5F)
                    : 0.0F, false);
            }
        }

        /// <summary>
        /// The number of Tx Channels into which metering data is available
        /// </summary>
        public UInt16 NumTxChannels
        {
            get { return this.m_numTxChannels; }
        }

        /// <summary>
        /// The number of Rx Channels for which metering data is available
        /// </summary>
        public UInt16 NumRxChannels
        {
            get { return this.m_numRxChannels; }
        }

        /// <summary>
        /// Gets the metering values of all of the Tx peaks.
        /// </summary>
        /// <returns>MeterValueArray</returns>
        public unsafe MeterValue[] GetTxMeterValues()
        {
            // The native peak buffer is read once per channel, so the count and the buffer must
            // come from the same message.
            return this.BuildArrayOfValues(m_txPeaks, m_numTxChannels);
        }

        /// <summary>
        /// Gets the metering values of all of the Rx peaks.
        /// </summary>
        /// <returns>MeterValueArray</returns>
        public unsafe MeterValue[] GetRxMeterValues()
        {
            return this.BuildArrayOfValues(m_rxPeaks, m_numRxChannels);
        }
    }
}
