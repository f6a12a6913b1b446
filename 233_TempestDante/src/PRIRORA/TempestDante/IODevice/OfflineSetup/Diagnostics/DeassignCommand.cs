using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// An instance of this type is the component that represents the command that can be included
    /// in the diagnostic suite for offline device configurations to unmake an assignment.
    /// </summary>
    [Export(typeof (IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeassignCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// Constructs the command using composition.
        /// </summary>
        public DeassignCommand()
        {
        }

        #region IOfflineSetupCommand

        /// <summary>
        /// Builds the DEASSIGN command with one mandatory argument, the configuration UID, read
        /// under the shared keyword from the base type.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return
                new Cmd("DEASSIGN", "Unmakes an existing assignment between an offline configuration and a device.",
                    HandleCommand,
                    new MandatoryArgument(UidKeyword,
                        "UID (int) of the offline device configuration at which an assignment is to be unmade."));
        }

        /// <summary>
        /// Reads the UID and asks the configuration source to drop the assignment; each outcome is
        /// reported on the console.
        /// </summary>
        private void HandleCommand(UserArgumentValues argumentValues)
        {
            int num;
            // A missing or non-integer UID ends the command here without writing any message of
            // its own.
            if (!argumentValues.GetInt32ValueForArgument(UidKeyword, out num))
                return;

            // The source reports failure as false, for example when no assignment exists at the
            // given UID.
            if (num < ushort.MinValue || num > ushort.MaxValue ||
                !OfflineDevicesConfig.DeassignConfiguration((ushort) num))
            {
                Console.WriteLine("Failed to unmake any assignment with UID {0}.", num);
                return;
            }

            Console.WriteLine("Unmade assignment at {0}.", num);
        }

        #endregion
    }
}
