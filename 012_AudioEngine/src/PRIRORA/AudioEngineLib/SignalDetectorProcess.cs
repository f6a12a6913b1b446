namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Signal detector on one leg; its present/absent state comes back through SignalDetectorRxMessageHandler.
    /// No file shows its DSP message codes: see UncodedProcessBlock.
    /// </summary>
    public sealed class SignalDetectorProcess : UncodedProcessBlock
    {
        public SignalDetectorProcess(ISendsToConnections connections, int num)
            : base(connections, num, 1)
        {
        }

        public override int NumOutputs => 1;

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.SIGNAL_DETECTOR_START_SLOT + Num;
        }
    }
}
