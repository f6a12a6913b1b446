namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Codes of the messages a DSP sends unasked, under which their handlers register. The codes
    /// that a copy of the handlers shows: TreeNodeStream.cs, the hardware monitor's message handler
    /// of another version, registers 40 for the CPU temperatures and 66 for the SFP module status;
    /// OpenLoadsHandler.cs, a copy of the load monitor, registers 48 for the DMA errors. No file
    /// shows the device's codes of the PSU (PMBus) status and of the sound card boot error: their
    /// values here are this build's, taken from codes no other received message uses.
    /// </summary>
    public static class RxCmd
    {
        public const int DspCpuTempsRecvd = 40;
        public const int AlgoLoadInfo = 48;
        public const int SfpStatus = 66;
        public const int PmbusStatus = 91;
        public const int SoundcardBootError = 92;
    }
}
