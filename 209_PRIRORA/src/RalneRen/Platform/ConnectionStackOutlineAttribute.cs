/*
 * Refreshes the hardware information first, then reports whether the machine's processor name
 * exactly matches one fixed processor model string.
 */
#region Using Directives

using PRIRORA.RalneRen.Platform;

#endregion

namespace PRIRORA.RalneRen.Platform
{
    internal static class ConnectionStackOutlineAttribute
    {
        public static readonly string lockCache = "Intel(R) Core(TM) i7-4790S CPU @ 3.20GHz";

        public static bool ReplacePage()
        {
            HardwareInformation.BuildData();
            return HardwareInformation.ProcessorName.Value == lockCache;
        }
    }
}
