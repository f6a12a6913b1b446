/*
 * Defines the Purge console command, which removes Dante devices from the local system. BuildCmd
 * describes the command with its name, help text, an optional deviceName parameter and
 * ExecutePurge as its action. ExecutePurge purges the named device when the argument is given, and
 * otherwise every device that is not online. In both cases it reports the outcome on the console.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Destruction;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IDeviceCommand))]
    internal sealed class OptionsScopeStubLoader : IDeviceCommand
    {
        #pragma warning disable 1591
        public const string reasonDisposedAndcancelInitialized = "Purge";
        public const string previousSyncObjectAndcancelInitialized = "Removes Dante devices that aren't online "
                                                    + "from the local system.";

        public static readonly PRIRORA.CmdInterp.PathHelper parentGeneratorAndcancelInitialized
                                                    = new PRIRORA.CmdInterp.PathHelper("deviceName", "Optional name of a "
                                                                                + "device, which may be full or "
                                                                                + "partial.");

        /// <summary>
        /// Filled in by MEF after construction, so it can only be used once composition has
        /// finished.
        /// </summary>
        [Import]
        private PRIRORA.TempestDante.IODevice.Destruction.Purger purger;
        #pragma warning restore 1591

        public ToolbarStream BuildCmd()
        {
            return new TeltanexScope(reasonDisposedAndcancelInitialized,
                                previousSyncObjectAndcancelInitialized,
                                new StoreSet(ExecutePurge),
                                parentGeneratorAndcancelInitialized);
        }

        private void ExecutePurge (IconDesigner arguments)
        {
            // The help text allows full or partial names; how a name is matched is left to the
            // purger.
            if (arguments.QuoteOptions(parentGeneratorAndcancelInitialized.Name, out string deviceNameArg))
            {
                PurgeByName(deviceNameArg);
            }
            else
            {
                PurgeAllOffline();
            }
        }

        private void PurgeByName (string deviceName)
        {
            uint purgedCount = purger.PurgeDevicesByName(deviceName,
                                                                                          out string purgedName);

            // A count of zero is reported as a failure. Otherwise the name returned by the purger
            // is printed, which may differ from the one typed.
            if (purgedCount == 0)
            {
                Console.WriteLine("Failed to purge \"{0}\" from the system.", deviceName);
            }
            else
            {
                Console.WriteLine("Purged {0}.", purgedName);
            }
        }

        private void PurgeAllOffline()
        {
            int deviceCount = purger.PurgeAllDevicesNotOnline();

            if (deviceCount == 0)
            {
                Console.WriteLine("No devices could be purged at the present time.");
            }
            else
            {
                // The plural suffix is added only above one: a count of 1 prints "Purged 1
                // device." and a count of 3 prints "Purged 3 devices."
                Console.WriteLine("Purged {0} device{1}.", deviceCount, deviceCount > 1 ? "s" : string.Empty);
            }
        }
    }
}
