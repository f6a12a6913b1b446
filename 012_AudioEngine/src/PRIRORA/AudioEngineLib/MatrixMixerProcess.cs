namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Matrix mixer: sixteen legs, the larger of its two rack types (8 and 16), which share one store.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class MatrixMixerProcess : UncodedProcessBlock
    {
        public MatrixMixerProcess(ISendsToConnections connections, int num)
            : base(connections, num, 16)
        {
        }

        public override int NumOutputs => 16;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.MATRIX_MIXER_START_SLOT + NumOutputs * Num + output;
        }
    }
}
