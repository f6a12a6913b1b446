namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;

    using Implementation;

    /// <summary>
    /// Command to delete an offline device configuration.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        private readonly IConfiguresOfflineDevices _serviceRef;

        [ImportingConstructor]
        private DeleteCommand(IConfiguresOfflineDevices serviceRef) => _serviceRef = serviceRef;

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            var cmdBase = new Cmd("DELete", "Deletes an existing device configuration (unmakes any link in the process).", Execute);
            cmdBase.AddArgument(new MandatoryArgument(IdArgs, "UID (int) of the configuration to be deleted."));

            return cmdBase;
        }

        private void Execute(UserArgumentValues args)
        {
            // A missing or non-integer UID ends the command here with nothing printed by this
            // method.
            if (!args.GetInt32ValueForArgument(IdArgs, out int uid))
                return;

            // The UID is narrowed to ushort before the lookup, so the configuration store is keyed
            // by a 16-bit value even though the argument is parsed as int; values outside it are refused.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !_serviceRef.DeleteConfiguration((ushort)uid))
            {
                // A false result is reported as "nothing deleted" for this UID; no other cause is
                // distinguished.
                Console.WriteLine("Failed to delete any device configuration with UID {0}.", uid);
                return;
            }

            Console.WriteLine("Deleted device configuration with UID {0}.", uid);
        }
    }
}
