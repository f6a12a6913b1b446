namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Two-input summer, with its solo feed as output 1.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class SummerProcess : UncodedProcessBlock
    {
        public SummerProcess(ISendsToConnections connections, int num)
            : base(connections, num, 2)
        {
        }

        public override int NumOutputs => 1;

        /// <summary>
        /// Output 1 is the solo feed, from its own slot range.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            return output != 1 ?
                FixedRoutes.SUMMER_START_SLOT + Num :
                FixedRoutes.SUMMER_SOLO_START_SLOT + Num;
        }
    }
}
