/*
 * Console command DELete, which removes a device configuration by UID. It receives
 * IConfiguresOfflineDevices through its importing constructor and keeps it in its own field, which
 * Execute uses instead of the base class's OfflineDevicesConfig property. Execute reads the int
 * UID, refuses a value that cannot fit a ushort, then asks the store to delete it and prints
 * whether that worked.
 */
#region Using Directives

using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteConfigurationCommand : OfflineConfigurationCommandBase, IOfflineSetupCommand 
    {
        /// <summary>
        /// Filled once by the importing constructor and read only by Execute.
        /// </summary>
        private readonly IConfiguresOfflineDevices offlineDevices;

        [ImportingConstructor]
        private DeleteConfigurationCommand(IConfiguresOfflineDevices offlineDevices)
        {
            this.offlineDevices = offlineDevices;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DELete",
                           "Deletes an existing device configuration (unmakes any link in the process).",
                           Execute,
                           new MandatoryArgument(UidArg, "UID (int) of the configuration to be deleted."));
        }

        private void Execute(UserArgumentValues args)
        {
            int uid;
            // If the argument cannot be read as an int, Execute stops here and prints nothing
            // itself.
            if (!args.GetInt32ValueForArgument(UidArg, out uid))
                return;

            // The int argument is cast to ushort, so a value outside 0..65535 is refused first
            // rather than wrapped onto a different configuration.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !offlineDevices.DeleteConfiguration((ushort)uid))
            {
                // Printed both for an out-of-range UID and when DeleteConfiguration returns false.
                System.Console.WriteLine("Failed to delete any device configuration with UID {0}.", uid);
                return;
            }
            System.Console.WriteLine("Deleted device configuration with UID {0}.", uid);
        }
    }
}
