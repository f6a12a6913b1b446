using System.ComponentModel.Composition;
using System;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Provides a command to interact with Tempest Dante I/O device configurations when
    /// no devices are networked.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DeleteCommand :
        OfflineSetupCommandBase,
        IOfflineSetupCommand
    {
        /// <summary>
        /// This is a constructor-injected reference to the same contract the base class also
        /// imports through a property. Execute uses this field.
        /// </summary>
        readonly IConfiguresOfflineDevices offlineDevicesConfig;

        [ImportingConstructor]
        DeleteCommand(
            IConfiguresOfflineDevices offlineDevicesConfig)
        {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        /// <summary>
        /// The name's capital letters look like a command-interpreter abbreviation convention. The
        /// single UID argument is mandatory.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            const string name = "DELete";

            const string description =
                "Deletes an existing device configuration (unmakes any link in the process).";

            CmdArgsDelegate handler = Execute;

            var arguments = new Argument[1]
            {
                new MandatoryArgument(
                    OfflineSetupCommandBase.UidArgumentName,
                    "UID (int) of the configuration to be deleted.")
            };

            return new Cmd(
                name,
                description,
                handler,
                arguments);
        }

        void Execute(UserArgumentValues arguments)
        {
            int uid;

            if (!arguments.GetInt32ValueForArgument(OfflineSetupCommandBase.UidArgumentName, out uid))
                return;

            // A false return means no configuration was deleted, for example because the UID is
            // unknown. A UID outside the ushort range is refused before the cast, so it cannot wrap.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !offlineDevicesConfig.DeleteConfiguration((ushort)uid))
            {
                Console.WriteLine(
                    "Failed to delete any device configuration with UID {0}.",
                    uid);

                return;
            }

            Console.WriteLine(
                "Deleted device configuration with UID {0}.",
                uid);
        }
    }
}
