/*
 * Adds a "Purge" diagnostic command that removes devices through the imported Purger. With a
 * device name it purges the devices matching that name, and without one it purges every device
 * that is not online. Execute takes exactly one of the two paths and reports the outcome on the
 * console.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Destruction;

namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
    /// <summary>
    /// Defines a command that exposes a diagnostic/informational interface
    /// to purge devices from the system.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class PurgeCommand : IDeviceCommand
    {

        #region Public Constants

        public const string CommandName = "Purge";
        public const string CommandDescription =
            "Removes Dante devices that aren't online from the local system.";

        #endregion Public Constants

        #region Public Static Fields

        /// <summary>
        /// BuildCmd and Execute share this instance, so the value is looked up under the same name
        /// that the command declared.
        /// </summary>
        public static readonly OptionalArgument DeviceNameArgument =
            new OptionalArgument(
                "deviceName", "Optional name of a device, which may be full or partial.", new object[0]);

        #endregion Public Static Fields

        #region Public Instance Methods

        public CmdBase BuildCmd()
        {
            return
                new Cmd(
                    CommandName, CommandDescription, Execute,
                    /* Args: */
                    DeviceNameArgument);
        }
		
		#endregion Public Instance Methods

        #region Private Member Functions

        private void Execute(UserArgumentValues args)
        {
            // A supplied name takes precedence, and the not-online sweep runs only when no name
            // was given.
            if (args.GetValueForArgument(DeviceNameArgument.Name, out string deviceName))
            {
                PurgeByName(deviceName);
                return;
            }

            PurgeAllNotOnline();
        }

        private void PurgeByName(string deviceName)
        {
            // A zero return counts as failure; otherwise the printed text is purgedName as set by
            // the purger, not the fragment that was typed.
            if (purger.PurgeDevicesByName(deviceName, out var purgedName) == 0)
            {
                Console.WriteLine(
                    "Failed to purge \"{0}\" from the system.", deviceName);
            }
            else
            {
                Console.WriteLine("Purged {0}.", purgedName);
            }
        }

        private void PurgeAllNotOnline()
        {
            var count = purger.PurgeAllDevicesNotOnline();
            if (count == 0)
            {
                Console.WriteLine("No devices could be purged at the present time.");
            }
            else
            {
                // The plural "s" is added only above one: 1 gives "Purged 1 device." and 3 gives
                // "Purged 3 devices."
                Console.WriteLine(
                    "Purged {0} device{1}.", count, (count > 1 ? "s" : string.Empty));
            }
        }
		
		#endregion Private Member Functions

        #region Private Fields

        /// <summary>
        /// MEF fills this after construction, and it is read only when the command runs, not when
        /// BuildCmd is called.
        /// </summary>
        [Import]
        private Purger purger;

        #endregion Private Fields
    }

    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *
}
