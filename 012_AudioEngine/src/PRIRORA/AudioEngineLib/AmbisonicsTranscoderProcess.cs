namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Ambisonics microphone transcoder, twelve legs as its ambisonics siblings.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class AmbisonicsTranscoderProcess : UncodedProcessBlock
    {
        public AmbisonicsTranscoderProcess(ISendsToConnections connections, int num)
            : base(connections, num, 12)
        {
        }

        public override int NumOutputs => 12;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.AMBISONICS_TRANSCODER_START_SLOT + NumOutputs * Num + output;
        }
    }
}
