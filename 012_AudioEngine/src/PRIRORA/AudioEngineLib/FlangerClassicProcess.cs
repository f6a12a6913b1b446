namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Classic flanger on one leg.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class FlangerClassicProcess : UncodedProcessBlock
    {
        public FlangerClassicProcess(ISendsToConnections connections, int num)
            : base(connections, num, 1)
        {
        }

        public override int NumOutputs => 1;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.FLANGER_CLASSIC_START_SLOT + Num;
        }
    }
}
