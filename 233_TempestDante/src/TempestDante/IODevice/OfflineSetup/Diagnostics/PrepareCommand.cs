/*
 * Provides the PREPare command, which creates a new offline device configuration bound to a Dante
 * device classification. Execute resolves the user's full or partial name through
 * DeviceClassificationsResolver and stops with a message if nothing resolves. Otherwise it asks
 * the inherited OfflineDevicesConfig service to create the configuration and prints what that
 * service returns.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    [ Export(typeof(IOfflineSetupCommand)) ]
    [ PartCreationPolicy(CreationPolicy.Shared) ]
    internal sealed class PrepareCommand
        :   OfflineSetupCommandBase
        ,   IOfflineSetupCommand
    {
        const string ClassificationArgument = "classification";

        public PrepareCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("PREPare","Prepares a new offline device configuration with a specified device contract.",this.Execute,
                new MandatoryArgument(ClassificationArgument,"Name (full or partial) of the device classification to form the linking contract of the offline configuration."));
        }

        void Execute(UserArgumentValues args)
        {
            string value;
            if(!args.GetValueForArgument(ClassificationArgument,out value))
            {
                return;
            }

            DanteDeviceClassification classification=DeviceClassificationsResolver.ResolveNameToClassification(value,true);
            // Casting null to Classification binds this comparison to the equality available for
            // the Classification type instead of one for DanteDeviceClassification.
            if(classification==(Classification)null)
            {
                Console.WriteLine("Failed to resolve a valid Dante device classification from \"{0}\".",value);
                return;
            }

            ISpecifiesOfflineDevice newConfig=this.OfflineDevicesConfig.CreateConfiguration(classification,null);
            // The new configuration is printed through its string form.
            Console.WriteLine("Prepared new offline device configuration {0}.",newConfig);
        }
    }
}
