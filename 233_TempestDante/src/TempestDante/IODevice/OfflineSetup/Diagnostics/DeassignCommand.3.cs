/*
 * Implements the DEASSIGN diagnostic command, which reads a UID argument and asks the base class's
 * imported OfflineDevicesConfig to remove the assignment held at that configuration. BuildCmd
 * pairs the command name and help text with Execute and a single uid parameter. Execute then
 * range-checks the UID, calls DeassignConfiguration and reports success or failure on the console.
 */
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;

    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeassignCommand :
        OfflineDeviceCommandBase,
        IOfflineSetupCommand
    {
        public DeassignCommand()
        {
         
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new TeltanexScope(
                "DEASSIGN",
                "Unmakes an existing assignment between an offline configuration and" +
                    " a device.",
                Execute,

                new ComponentCollection(
                    UidParameter,
                    "UID (int) of the offline device configuration at which an assignment" +
                        " is to be unmade."));
        }

        private void Execute(IconDesigner scope)
        {
            int uid;
            // A false result from DisconnectDialog ends the command here, and Execute prints no
            // message of its own.
            if (!scope.DisconnectDialog(UidParameter, out uid))
            {
                return;
            }
            // A UID outside the ushort range matches no assignment; a false result means nothing
            // was linked at that UID or it does not exist.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !OfflineDevicesConfig.DeassignConfiguration((ushort)uid))
            {
                System.Console.WriteLine(
                    "Failed to unmake any assignment with UID {0}.",
                    uid);
                return;
            }

            // This line is reached only when the UID fits in a ushort and DeassignConfiguration
            // returned true; for example, uid 7 prints "Unmade assignment at 7.".
            System.Console.WriteLine(
                "Unmade assignment at {0}.",
                uid);
        }
    }







}
