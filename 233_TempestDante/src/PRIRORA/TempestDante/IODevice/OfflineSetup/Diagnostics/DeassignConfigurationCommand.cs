/*
 * Adds a DEASSIGN console command that reads an integer UID, checks that it fits a ushort, and
 * asks the imported offline device configuration service to undo the assignment at that UID. It
 * prints one line for success or failure.
 */
using PRIRORA.CmdInterp;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeassignConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        public DeassignConfigurationCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DEASSIGN",
            "Unmakes an existing assignment between an offline configuration and a device.",
            Deassign,
            new MandatoryArgument(UidArgument, "UID (int) of the offline device configuration at which an assignment is to be unmade."));
        }

        private void Deassign(UserArgumentValues args)
        {
            // If the uid value can't be read as an int, the handler returns without printing
            // anything itself. Both an out-of-range UID and a false result from
            // DeassignConfiguration print the same failure line. Short-circuit evaluation means
            // DeassignConfiguration runs only after the range check passes.
            if (!args.GetInt32ValueForArgument(UidArgument, out int uid)) return;

            // Out-of-range input is refused before the ushort cast, so it cannot wrap onto another UID.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !OfflineDevicesConfig.DeassignConfiguration((ushort)uid))
                Console.WriteLine("Failed to unmake any assignment with UID {0}.", uid);

            else Console.WriteLine("Unmade assignment at {0}.", uid);
        }
    }
}
