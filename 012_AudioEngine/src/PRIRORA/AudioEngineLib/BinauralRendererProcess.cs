namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Binaural renderer: twelve legs, the largest of its three rack types (4, 8 and 12), which share one store.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class BinauralRendererProcess : UncodedProcessBlock
    {
        public BinauralRendererProcess(ISendsToConnections connections, int num)
            : base(connections, num, 12)
        {
        }

        public override int NumOutputs => 12;
    }
}
