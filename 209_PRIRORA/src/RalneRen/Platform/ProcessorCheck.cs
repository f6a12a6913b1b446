/*
 * Reports whether the processor matches one fixed name, rebuilding the hardware data on every call
 * and comparing the strings exactly.
 */
using PRIRORA.RalneRen.Platform;

namespace PRIRORA.RalneRen.Platform
{
    internal static class ProcessorCheck
    {
        public static readonly string TargetProcessorName = "Intel(R) Core(TM) i7-4790S CPU @ 3.20GHz";

        public static bool IsTargetProcessor()
        {
            HardwareInformation.BuildData();
            return HardwareInformation.ProcessorName.Value == TargetProcessorName;
        }
    }
}
