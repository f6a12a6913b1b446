/*
 * Implements the DELete diagnostic command, which removes one offline device configuration by UID.
 * The store it deletes from arrives through the MEF importing constructor, and the uid parameter
 * name comes from OfflineDeviceCommandBase. Execute reads the UID, range-checks it, calls
 * DeleteConfiguration and prints the outcome.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class DeleteCommand :
        OfflineDeviceCommandBase,
        IOfflineSetupCommand
    {
        /// <summary>
        /// This field is set once by the importing constructor. Execute deletes through it rather
        /// than through the base class's OfflineDevicesConfig property import.
        /// </summary>
        private readonly IConfiguresOfflineDevices configurations;

        /// <summary>
        /// MEF can call this private constructor because it is marked ImportingConstructor. The
        /// Shared policy means one instance per container serves every run of the command.
        /// </summary>
        [ImportingConstructor]
        private DeleteCommand(IConfiguresOfflineDevices configurations)
        {
            this.configurations = configurations;
        }

        ToolbarStream IOfflineSetupCommand.BuildCmd()
        {
            return new TeltanexScope(
                "DELete",
                "Deletes an existing device configuration (unmakes any link in the process).",
                Execute,

                new ComponentCollection(
                    UidParameter,
                    "UID (int) of the configuration to be deleted."));
        }

        private void Execute(IconDesigner scope)
        {
            int uid;
            if (!scope.DisconnectDialog(UidParameter, out uid))
            {
                return;
            }

            // The UID is narrowed to ushort before deletion, so values outside its range are
            // refused first rather than wrapped onto another configuration's UID.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !configurations.DeleteConfiguration((ushort)uid))
            {
                System.Console.WriteLine(
                    "Failed to delete any device configuration with UID {0}.",
                    uid);
                return;
            }

            // Printed only after DeleteConfiguration returned true for an in-range UID, for
            // example "Deleted device configuration with UID 4.".
            System.Console.WriteLine(
                "Deleted device configuration with UID {0}.",
                uid);

            return;
        }
    }



}
