/*
 * Creates and links the per-port redundancy-enabled-state functions. ReplacePage names the
 * function through a shared StreamService, then builds a main function for even IndexOnHost ports
 * and a backup function for odd ones. ShowNetwork later walks the controllers in pairs and gives
 * each backup function a reference to the main function of the controller just before it.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
    internal static class FormSite
    {
        private static readonly StreamService portRedundancyEnabledState = new StreamService("PortRedundancyEnabledState");

        public static RedundancyEnabledStateFunction ReplacePage(MadiPortDriver portDriver, int instance, int index)
        {
            var functionId = new FunctionId(portRedundancyEnabledState.ReplacePage(portDriver), portDriver.Regularity, instance, index);
            // Even host indexes are main cards, so ports 0 and 2 are main and ports 1 and 3 are
            // their backups.
            if (portDriver.IndexOnHost % 2 == 0) // main
                return new MainRedundancyEnabledStateFunction(functionId, portDriver);

            // backup card
            return new BackupRedundancyEnabledStateFunction(new FunctionId(portRedundancyEnabledState.ReplacePage(portDriver), portDriver.Regularity, instance, index), portDriver);
        }

        public static void ShowNetwork(MadiPortController[] controllers)
        {
            // The array must alternate main and backup controllers and hold an even count, so that
            // index + 1 is always a backup slot.
            for (int index = 0; index < controllers.Length; index += 2) // config main port redundancy referenced by backup port redundancy functions
            {
                var mainFunction = controllers[index].RedundancyEnabledStateFunction as MainRedundancyEnabledStateFunction;
                (controllers[index + 1].RedundancyEnabledStateFunction as BackupRedundancyEnabledStateFunction).MainFunction = mainFunction;
            }
        }
    }
}
