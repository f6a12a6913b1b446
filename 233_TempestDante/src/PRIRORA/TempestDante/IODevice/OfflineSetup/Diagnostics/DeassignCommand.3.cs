namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;

    using System.ComponentModel.Composition;

    using Implementation;


    /// <summary>
    /// Command to unmake the assignment at an offline device configuration.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeassignCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// Parameterless construction is enough; the configuration store arrives through the base
        /// class import.
        /// </summary>
        public DeassignCommand() { }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            var cmdBase = new Cmd("DEASSIGN", "Unmakes an existing assignment between an offline configuration and a device.", Execute);
            cmdBase.AddArgument(new MandatoryArgument(IdArgs, "UID (int) of the offline device configuration at which an assignment is to be unmade."));

            return cmdBase;
        }

        private void Execute(UserArgumentValues args)
        {
            // An unparsable UID ends the command without output beyond the argument parser's own.
            if (!args.GetInt32ValueForArgument(IdArgs, out int uid))
                return;

            // A false result covers both an unknown UID and a configuration that had no
            // assignment; both print the same failure message, as does a UID outside the ushort range.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !OfflineDevicesConfig.DeassignConfiguration((ushort)uid))
            {
                Console.WriteLine("Failed to unmake any assignment with UID {0}.", uid);
                return;
            }

            Console.WriteLine("Unmade assignment at {0}.", uid);
        }
    }
}
