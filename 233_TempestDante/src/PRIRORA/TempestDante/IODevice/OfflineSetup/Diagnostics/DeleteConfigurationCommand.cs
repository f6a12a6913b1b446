/*
 * Adds a DELete console command that deletes the offline device configuration with a given UID. It
 * parses the UID as an int, rejects values outside the ushort range, and passes the rest to the
 * configuration service supplied through MEF constructor injection.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// Delete uses this injected instance rather than the OfflineDevicesConfig property
        /// imported by the base class.
        /// </summary>
        private readonly IConfiguresOfflineDevices offlineDevices;

        /// <summary>
        /// MEF can call this private constructor because it is marked as the importing constructor,
        /// and it passes in the shared configuration service.
        /// </summary>
        [ImportingConstructor]
        private DeleteConfigurationCommand(IConfiguresOfflineDevices offlineDevices)
        {
            this.offlineDevices = offlineDevices;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DELete",
            "Deletes an existing device configuration (unmakes any link in the process).",
            Delete,
            new MandatoryArgument(UidArgument, "UID (int) of the configuration to be deleted."));
        }

        private void Delete(UserArgumentValues args)
        {
            if (!args.GetInt32ValueForArgument(UidArgument, out int uid))
                return;

            // UIDs are 16-bit, so input outside the ushort range is rejected before the cast.
            if (uid < ushort.MinValue || uid > ushort.MaxValue)
            {
                // This prints the same wording as a failed delete, so the console output does not
                // show whether the UID was out of range or simply not found.
                Console.WriteLine("Failed to delete any device configuration with UID {0}.", uid);
                return;
            }

            // A false return from DeleteConfiguration is the only sign that no configuration was
            // deleted.
            if (!offlineDevices.DeleteConfiguration((ushort)uid))
                Console.WriteLine("Failed to delete any device configuration with UID {0}.", uid);

            else Console.WriteLine("Deleted device configuration with UID {0}.", uid);
        }
    }
}
