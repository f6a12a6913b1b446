/*
 * Reports effects DSP resource costs from the console DSP contracts and turns a cost into a
 * percentage of the current total.
 */
namespace AudioServer
{
    using PRIRORA.NetworkTypes;
    using ConsoleHardwareConfiguration = PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

    internal static class MemoryToken
    {
        public static double OrderResource
        {
            get
            {
                return ConsoleHardwareConfiguration.ConsoleDspContracts.GetCurrentTotalEffectsResourceCost();
            }
        }

        public static double AddCommand(this EffectsRackType effectsRackType)
        {
            return ConsoleHardwareConfiguration.ConsoleDspContracts.GetCurrentDspResourceCost(effectsRackType);
        }

        public static double CheckComponent(double dspResourceCost)
        {
            if (MemoryToken.OrderResource <= 0)
            {
                return 100;
            }

            // Example: a cost of 25 against a total of 200 gives 12.5; a total of zero or less
            // returns 100 instead of dividing.
            return 100.0 * dspResourceCost / MemoryToken.OrderResource;
        }
    }
}
