/*
 * Provides the DEASSIGN offline-setup command, which MEF exports as a shared IOfflineSetupCommand.
 * BuildCmd describes the command and its mandatory uid argument, and the interpreter later invokes
 * Execute with the parsed values. Execute asks the inherited OfflineDevicesConfig service to drop
 * the assignment at that UID and prints the outcome.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;

    [ Export(typeof(IOfflineSetupCommand)) ]
    [ PartCreationPolicy(CreationPolicy.Shared) ]
    internal sealed class DeassignCommand
        :   OfflineSetupCommandBase
        ,   IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            // The argument is declared under the base class's UidArgument key, so Execute reads it
            // back under the same name.
            return new Cmd("DEASSIGN", "Unmakes an existing assignment between an offline configuration and a device.", this.Execute,
                new MandatoryArgument(UidArgument, "UID (int) of the offline device configuration at which an assignment is to be unmade."));
        }

        void Execute(UserArgumentValues args)
        {
            int num;
            // A missing or non-integer uid ends the command here, and this method prints no
            // message for it.
            if(!args.GetInt32ValueForArgument(UidArgument,out num))
            {
                return;
            }

            // A UID outside the ushort range matches no assignment, so it is reported as a failure
            // before any cast to ushort.
            if(num < ushort.MinValue || num > ushort.MaxValue || !this.OfflineDevicesConfig.DeassignConfiguration((ushort)num))
            {
                Console.WriteLine("Failed to unmake any assignment with UID {0}.",num);
                return;
            }

            Console.WriteLine("Unmade assignment at {0}.",num);
        }
    }
}
