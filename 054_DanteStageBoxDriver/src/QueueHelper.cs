using System.Collections.Generic;

using TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Helper methods for configuring analogue gain conditioning.
    /// </summary>
    internal static class QueueHelper
    {
        /// <summary>
        /// Called by Device Factory when building device and also by the item changed
        /// handlers when gain parameters are toggled.
        /// </summary>
        /// <param name="analogues">The analogue inputs to configure.</param>
        /// <param name="info">Supplies the auto pad and operating level parameters.</param>
        public static void ProcessIcon
            (this IEnumerable<StoreSet> analogues,
            IProvidesAnalogueGainConditioning info)
        {
            // For each channel the auto pad is passed first, then every gain handler is given both
            // the auto pad and the operating level.
            foreach (StoreSet ch in analogues)
            {
                ch.InsertDirectoryAndJoinDirectory(info.AutoPadEnable);

                // OperatingLevel is read once per handler; an info of type DialogDictionary throws
                // NotSupportedException here.
                foreach (GainAdjustmentHandler gainInfo in ch.DisableQueueAndJoinDirectory)
                {
                    gainInfo.ConfigureDeviceGainRangeModifiers
                        (info.AutoPadEnable,
                        info.OperatingLevel);
                }
            }
        }
    }
}
