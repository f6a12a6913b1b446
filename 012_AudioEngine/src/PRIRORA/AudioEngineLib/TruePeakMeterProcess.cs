namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Six-channel true peak meter.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class TruePeakMeterProcess : UncodedProcessBlock
    {
        private const int NumChannels = 6;

        public TruePeakMeterProcess(ISendsToConnections connections, int num)
            : base(connections, num, NumChannels)
        {
        }

        /// <summary>
        /// The block's meters: the six signal meters first, then the six peak-hold meters.
        /// </summary>
        public static int GetSignalMeterIndex(int channel)
        {
            return channel;
        }

        public static int GetPeakHoldMeterIndex(int channel)
        {
            return NumChannels + channel;
        }

        /// <summary>
        /// No message is sent for the reset (see UncodedProcessBlock).
        /// </summary>
        public void ResetPeakHold()
        {
        }

        public override int NumOutputs => NumChannels;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.TRUE_PEAK_METER_START_SLOT + NumOutputs * Num + output;
        }
    }
}
