namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Six-channel true peak meter.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class TruePeakMeterProcess : UncodedProcessBlock
    {
        public TruePeakMeterProcess(ISendsToConnections connections, int num)
            : base(connections, num, 6)
        {
        }

        public override int NumOutputs => 6;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.TRUE_PEAK_METER_START_SLOT + NumOutputs * Num + output;
        }
    }
}
