namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Ambisonics encoder of twelve legs.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class AmbisonicsEncoderProcess : UncodedProcessBlock
    {
        public AmbisonicsEncoderProcess(ISendsToConnections connections, int num)
            : base(connections, num, 12)
        {
        }

        public override int NumOutputs => 12;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.AMBISONICS_ENCODER_START_SLOT + NumOutputs * Num + output;
        }
    }
}
