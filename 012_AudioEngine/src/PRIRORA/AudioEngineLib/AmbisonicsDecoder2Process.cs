namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Ambisonics decoder (second version) of twelve legs.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class AmbisonicsDecoder2Process : UncodedProcessBlock
    {
        public AmbisonicsDecoder2Process(ISendsToConnections connections, int num)
            : base(connections, num, 12)
        {
        }

        public override int NumOutputs => 12;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.AMBISONICS_DECODER_2_START_SLOT + NumOutputs * Num + output;
        }
    }
}
