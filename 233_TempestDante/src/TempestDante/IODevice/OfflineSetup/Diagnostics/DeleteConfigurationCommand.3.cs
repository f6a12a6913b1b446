/*
 * Provides the DELete shell command, which removes an offline device configuration by UID. Unlike
 * the commands that use the base class's imported OfflineDevicesConfig property, it receives
 * IConfiguresOfflineDevices through its own importing constructor and calls that object. Execute
 * parses the UID itself and reports the result on the console.
 */
extern alias TempestDante_IODevice_OfflineSetup;

using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using TempestDante_IODevice_OfflineSetup::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class DeleteConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// Assigned once, by the container-invoked constructor. Every Execute call uses this same
        /// object.
        /// </summary>
        private readonly IConfiguresOfflineDevices offlineDevices;

        /// <summary>
        /// The constructor is private, but MEF can still call it because of this attribute, and it
        /// supplies the exported IConfiguresOfflineDevices.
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
                           Execute,
                           new MandatoryArgument(UidArgument,
                                                 "UID (int) of the configuration to be deleted."));
        }

        private void Execute(UserArgumentValues args)
        {
            int uid;

            // A missing or non-integer argument ends the command without a message from this
            // method.
            if (!args.GetInt32ValueForArgument(UidArgument, out uid))
                return;

            // The UID is read as an int but narrowed to ushort, so a value outside 0..65535 is
            // refused first rather than wrapped onto another configuration.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !offlineDevices.DeleteConfiguration((ushort) uid))
            {
                // Printed both for a UID outside the ushort range and when DeleteConfiguration
                // reports false.
                Console.WriteLine("Failed to delete any device configuration with UID {0}.",
                                  uid);
                return;
            }

            Console.WriteLine("Deleted device configuration with UID {0}.",
                              uid);
        }
    }
}
