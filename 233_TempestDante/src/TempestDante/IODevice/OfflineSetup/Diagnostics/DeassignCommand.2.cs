/*
 * Registers the DEASSIGN command, which takes a mandatory uid and asks the inherited
 * OfflineDevicesConfig to remove the device assignment held at that offline configuration.
 * BuildCmd wires Execute as the handler, and Execute parses the uid, range-checks it and prints a
 * failure or a success line.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using System;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class DeassignCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// This is an explicit interface implementation, so BuildCmd is reached only through
        /// IOfflineSetupCommand, which is how OfflineSetupDeviceCommand collects it.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DEASSIGN", "Unmakes an existing assignment between an offline configuration and a device.", Execute, new MandatoryArgument(UidArgument, "UID (int) of the offline device configuration at which an assignment is to be unmade."));
        }

        private void Execute(UserArgumentValues args)
        {
            // If the uid is absent or not an Int32, Execute returns without printing anything
            // itself.
            if (!args.GetInt32ValueForArgument(UidArgument, out int i))
            {
                return;
            }

            // A uid outside the ushort range is refused before the cast, so it cannot wrap; the
            // configuration itself stays and only its assignment is removed.
            if (i < ushort.MinValue || i > ushort.MaxValue || !OfflineDevicesConfig.DeassignConfiguration((ushort)i))
            {
                Console.WriteLine("Failed to unmake any assignment with UID {0}.", i);
                return;
            }

            Console.WriteLine("Unmade assignment at {0}.", i);
        }
    }
}
