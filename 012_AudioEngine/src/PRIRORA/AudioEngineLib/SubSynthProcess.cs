namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Sub-harmonic synthesiser.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class SubSynthProcess : UncodedProcessBlock
    {
        public SubSynthProcess(ISendsToConnections connections, int num)
            : base(connections, num, 1)
        {
        }

        public override int NumOutputs => 1;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.SUB_SYNTH_START_SLOT + Num;
        }
    }
}
