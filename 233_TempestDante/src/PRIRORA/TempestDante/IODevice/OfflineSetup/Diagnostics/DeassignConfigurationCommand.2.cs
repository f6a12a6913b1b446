/*
 * Console command DEASSIGN, which removes the assignment held at one offline configuration. It
 * takes a mandatory UID argument, checks the UID's range and calls DeassignConfiguration on the
 * base class's imported OfflineDevicesConfig, then reports the result.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;

    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeassignConfigurationCommand : OfflineConfigurationCommandBase, IOfflineSetupCommand
    {
        public DeassignConfigurationCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DEASSIGN",
                           "Unmakes an existing assignment between an offline configuration and a device.",
                           Execute,
                           new MandatoryArgument(UidArg, "UID (int) of the offline device configuration at which an assignment is to be unmade."));
        }

        /// <summary>
        /// Returns without any message of its own when the argument cannot be read as an int.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            int uid;
            if (!args.GetInt32ValueForArgument(UidArg, out uid))
                return;

            // A value outside 0..65535 is refused before the ushort cast, so it cannot wrap to another UID.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !OfflineDevicesConfig.DeassignConfiguration((ushort)uid))
            {
                // One message covers two cases: a UID out of range (70000, say) and a UID the
                // store would not deassign.
                Console.WriteLine("Failed to unmake any assignment with UID {0}.", uid);
                return;
            }
            Console.WriteLine("Unmade assignment at {0}.", uid);
        }
    }
}
