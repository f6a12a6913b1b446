/*
 * Reports a hardware platform as embedded for exactly the two console and meter-bridge values
 * tested; every other value gives false.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    public static class HardwarePlatformExtensions
    {
        public static bool IsEmbedded(this HardwarePlatform hardwarePlatform)
        {
            return hardwarePlatform == HardwarePlatform.TempestConsole || hardwarePlatform == HardwarePlatform.TempestMeterBridge;
        }
    }
}
