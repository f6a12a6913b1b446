/*
 * Provides the DELete offline-setup command, exported through MEF as a shared
 * IOfflineSetupCommand, which removes a stored device configuration by UID. Unlike the other
 * base-derived commands, it receives the configuration service through its constructor. It calls
 * DeleteConfiguration on that field and reports success or failure on the console.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    [ Export(typeof(IOfflineSetupCommand)) ]
    [ PartCreationPolicy(CreationPolicy.Shared) ]
    internal sealed class DeleteCommand
        :   OfflineSetupCommandBase
        ,   IOfflineSetupCommand
    {
        readonly IConfiguresOfflineDevices configSvc;

        /// <summary>
        /// MEF calls this non-public constructor because it is marked ImportingConstructor, so
        /// configSvc is set before BuildCmd can hand out the Execute delegate.
        /// </summary>
        [ImportingConstructor]
        DeleteCommand(IConfiguresOfflineDevices configSvc)
        {
            this.configSvc=configSvc;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DELete","Deletes an existing device configuration (unmakes any link in the process).",
                this.Execute,
                new MandatoryArgument(UidArgument,"UID (int) of the configuration to be deleted."));
        }

        void Execute(UserArgumentValues args)
        {
            int num;
            // If the uid cannot be read as an int, nothing is deleted and this method prints
            // nothing.
            if(!args.GetInt32ValueForArgument(UidArgument,out num))
            {
                return;
            }

            // Input outside the ushort range is rejected before the cast, so it cannot wrap onto
            // a different configuration.
            if(num<ushort.MinValue||num>ushort.MaxValue||!this.configSvc.DeleteConfiguration((ushort)num))
            {
                Console.WriteLine("Failed to delete any device configuration with UID {0}.",num);
                return;
            }

            Console.WriteLine("Deleted device configuration with UID {0}.",num);
        }
    }
}
