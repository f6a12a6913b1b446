/*
 * Registers the DELete command, which deletes an offline device configuration chosen by its uid.
 * It gets IConfiguresOfflineDevices through a private MEF importing constructor and calls
 * DeleteConfiguration on that instance, not on the OfflineDevicesConfig property it also inherits.
 * Execute parses and range-checks the uid, then prints whether the delete succeeded.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        private readonly IConfiguresOfflineDevices offlineDevices;

        /// <summary>
        /// MEF uses this constructor even though it is private. The base class also imports
        /// OfflineDevicesConfig as a property, so two references to the service exist.
        /// </summary>
        [ImportingConstructor]
        private DeleteCommand(IConfiguresOfflineDevices offlineDevices)
        {
            this.offlineDevices = offlineDevices;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DELete", "Deletes an existing device configuration (unmakes any link in the process).", Execute, new MandatoryArgument(UidArgument, "UID (int) of the configuration to be deleted."));
        }

        private void Execute(UserArgumentValues args)
        {
            // A missing or non-integer uid ends the command silently.
            if (!args.GetInt32ValueForArgument(UidArgument, out int i))
            {
                return;
            }

            // A UID outside the ushort range is refused before the cast, so it cannot wrap onto
            // another configuration; the message shows the typed value.
            if (i < ushort.MinValue || i > ushort.MaxValue || !this.offlineDevices.DeleteConfiguration((ushort)i))
            {
                Console.WriteLine("Failed to delete any device configuration with UID {0}.", i);
                return;
            }

            Console.WriteLine("Deleted device configuration with UID {0}.", i);
        }
    }
}
