using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// An instance of this type is the command to be registered with the
    /// <see cref="ICmdInputMediator"/> to delete an offline device configuration.
    /// </summary>
    [Export(typeof (IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// The offline device configuration source.
        /// </summary>
        private readonly IConfiguresOfflineDevices offlineDevicesConfig;

        /// <summary>
        /// Constructs the command using composition.
        /// </summary>
        /// <param name="offlineDevicesConfig">configuration source.</param>
        [ImportingConstructor]
        private DeleteCommand(IConfiguresOfflineDevices offlineDevicesConfig)
        {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        #region IOfflineSetupCommand

        /// <summary>
        /// Builds the DELete command; its help text says deleting a configuration also unmakes any
        /// link it holds.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DELete", "Deletes an existing device configuration (unmakes any link in the process).",
                HandleCommand, new MandatoryArgument(UidKeyword, "UID (int) of the configuration to be deleted."));
        }

        /// <summary>
        /// Reads the UID, deletes the configuration with that UID and writes whether it succeeded.
        /// </summary>
        private void HandleCommand(UserArgumentValues argumentValues)
        {
            int num;
            // If the UID cannot be read as an integer, the handler returns without deleting
            // anything.
            if (!argumentValues.GetInt32ValueForArgument(UidKeyword, out num))
                return;

            // This uses the source injected through the constructor rather than the base type's
            // imported property; both have the same contract type. A UID outside the ushort range
            // is refused before the cast, so it cannot wrap onto another configuration.
            if (num < ushort.MinValue || num > ushort.MaxValue ||
                !offlineDevicesConfig.DeleteConfiguration((ushort) num))
            {
                Console.WriteLine("Failed to delete any device configuration with UID {0}.", num);
                return;
            }

            Console.WriteLine("Deleted device configuration with UID {0}.", num);
        }

        #endregion
    }
}
