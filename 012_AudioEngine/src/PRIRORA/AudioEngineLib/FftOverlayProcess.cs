namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// FFT overlay analyser on a stereo pair; it has no outputs.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class FftOverlayProcess : UncodedProcessBlock
    {
        public FftOverlayProcess(ISendsToConnections connections, int num)
            : base(connections, num, 2)
        {
        }

        public override int NumOutputs => 0;
    }
}
