namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Codes of the messages sent to a DSP that their callers name. OpenLoadsHandler.cs, a copy of
    /// the load monitor, sends 44 to clear the load data and 45 to ask for it. No file shows the
    /// device's code of the redundancy (active or dormant) state: its value here is this build's,
    /// taken from a code no other sent message uses.
    /// </summary>
    public static class TxCmd
    {
        public const int ClearLoadData = 44;
        public const int GetLoadData = 45;
        public const int RedundancyState = 91;
    }
}
