namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Codes of the messages a DSP sends unasked, under which their handlers register. Only the
    /// codes that a copy of the handlers shows are held here: TreeNodeStream.cs, the hardware
    /// monitor's message handler of another version, registers 40 for the CPU temperatures and 66
    /// for the SFP module status.
    /// </summary>
    public static class RxCmd
    {
        public const int DspCpuTempsRecvd = 40;
        public const int SfpStatus = 66;
    }
}
