namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Stereo auto panner.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class AutoPanProcess : UncodedProcessBlock
    {
        public AutoPanProcess(ISendsToConnections connections, int num)
            : base(connections, num, 2)
        {
        }

        public override int NumOutputs => 2;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.AUTO_PAN_START_SLOT + NumOutputs * Num + output;
        }
    }
}
