/*
 * Provides the "Purge" diagnostics command, which removes Dante devices from the local system
 * through the imported Purger. When a device name is given, devices matching that full or partial
 * name are purged and their names are printed. Without a name, every device that isn't online is
 * purged and the count is reported. All results are written to the console.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice

{

    [Export(typeof(IDeviceCommand))]
    sealed class EditorProviderConditionInfo : IDeviceCommand
    {

        public const string addressCollectionAndoptionsCollection = "Purge", valuesCache = "Removes Dante devices that aren't online from the local system.";

        /// <summary>
        /// Static, so Execute looks up the value by the Name of the same argument instance that
        /// BuildCmd registered.
        /// </summary>
        public static readonly OptionalArgument rootTimerAndoptionsCollection = new OptionalArgument("deviceName", "Optional name of a device, which may be full or partial.");

        /// <summary>
        /// A field import, which MEF fills after construction, so it is available only once
        /// composition has finished.
        /// </summary>
        [Import]
        Purger purger;


        public CmdBase BuildCmd()
        {
            return new Cmd(addressCollectionAndoptionsCollection, valuesCache, Execute, EditorProviderConditionInfo.rootTimerAndoptionsCollection);
        }

        /// <summary>
        /// The name branch returns, so a given name never also triggers the purge of all offline
        /// devices.
        /// </summary>
        void Execute(UserArgumentValues arguments)
        {

            if (arguments.GetValueForArgument(EditorProviderConditionInfo.rootTimerAndoptionsCollection.Name, out string deviceName))
            {
                PurgeByName(deviceName);
                return;
            }
            
            PurgeAllNotOnline();

        }

        void PurgeByName(string deviceName)
        {

            // A purged count of zero is reported as a failure; otherwise purgedNames is printed as
            // returned.
            if (purger.PurgeDevicesByName(deviceName, out var purgedNames) == 0)
            {
                Console.WriteLine("Failed to purge \"{0}\" from the system.", deviceName);
                return;
            }

            Console.WriteLine("Purged {0}.", purgedNames);

        }

        void PurgeAllNotOnline()
        {
            var count = purger.PurgeAllDevicesNotOnline();

            switch (count)
            {
                case 0:
                    Console.WriteLine("No devices could be purged at the present time.");
                    break;
                default:
                    // The suffix follows the count: 1 prints "Purged 1 device." and 3 prints
                    // "Purged 3 devices.".
                    Console.WriteLine("Purged {0} device{1}.", count, count > 1 ? "s" : string.Empty);
                    break;
            }

        }

    }

}
