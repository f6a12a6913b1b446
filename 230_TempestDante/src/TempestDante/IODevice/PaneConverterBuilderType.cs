/*
 * Provides the "Purge" console command, which removes Dante devices that aren't online, through an
 * imported Purger. BuildCmd wires RunPurge to one optional device-name argument. When a name is
 * given, only devices matching that full or partial name are purged; otherwise every device that
 * isn't online is purged. Each path prints its result to the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IDeviceCommand))]
    sealed internal class PaneConverterBuilderType : IDeviceCommand
    {
        #region Static Fields and Constants

        /// <summary>
        /// Command name, description and optional argument that BuildCmd passes to the Cmd.
        /// </summary>
        public const string previousContainerAndlastSyncObject = "Purge";
        public const string currentIdAndlastSyncObject = "Removes Dante devices that aren't online from the local system.";
        public static readonly OptionalArgument firstNameAndlastSyncObject = new("deviceName", "Optional name of a device, which may be full or partial.");

        #endregion
#pragma warning disable 0649 // field is never assigned (MEF fields can be assigned through MEF rather than through assignment)

        /// <summary>
        /// Set by MEF composition, so it is null until the part has been composed.
        /// </summary>
        [Import]
        private Purger purger;
#pragma warning restore 0649 // field is never assigned


        public CmdBase BuildCmd()
        {
            return new Cmd(previousContainerAndlastSyncObject, currentIdAndlastSyncObject, RunPurge, firstNameAndlastSyncObject);
        }

        private void RunPurge(UserArgumentValues arguments)
        {
            // The argument's presence picks the path: with a name only matching devices are
            // purged, without one every device that isn't online is purged.
            if (arguments.GetValueForArgument(firstNameAndlastSyncObject.Name, out string? deviceName))
            {
                PurgeByName(deviceName);
            }
            else
            {
                PurgeAllNotOnline();
            }
        }

        private void PurgeByName(string deviceName)
        {
            // A result of zero counts as failure; otherwise the names reported back by the purger
            // are printed.
            if (purger.PurgeDevicesByName(deviceName, out string? purgedNames) is 0)
                Console.WriteLine(@"Failed to purge ""{0}"" from the system.", deviceName);
            else
                Console.WriteLine("Purged {0}.", purgedNames);
        }

        private void PurgeAllNotOnline()
        {
            int purgedCount = purger.PurgeAllDevicesNotOnline();
            if (purgedCount is 0)
                Console.WriteLine("No devices could be purged at the present time.");
            else
                Console.WriteLine("Purged {0} device{1}.", purgedCount, purgedCount > 1 ? "s" : string.Empty);
        }

    }
}
