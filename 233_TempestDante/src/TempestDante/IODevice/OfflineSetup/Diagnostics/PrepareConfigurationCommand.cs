/*
 * Defines the PREPare console command, which creates a new offline device configuration from a
 * device classification name. Execute resolves the name through DeviceClassificationsResolver and
 * stops with a message if no classification is found. Otherwise it asks the inherited
 * OfflineDevicesConfig to create the configuration and prints the returned object.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [ Export( typeof( IOfflineSetupCommand ) )]
    [ PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class PrepareConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return ( new Cmd( "PREPare",
                              "Prepares a new offline device configuration with a specified device contract.",
                              Execute,
                              new MandatoryArgument( ClassificationArgument,
                                                     "Name (full or partial) of the device classification to form the linking contract of the offline configuration." )));
        }

        private void Execute( UserArgumentValues arguments )
        {
            String classificationName;

            if ( !arguments.GetValueForArgument( ClassificationArgument, out classificationName ))
            {
                return;
            }

            // The help text allows a full or partial name. A null result means no classification
            // was resolved from it, and nothing is created.
            var danteDeviceClassification = DeviceClassificationsResolver.ResolveNameToClassification( classificationName, true );

            if ( danteDeviceClassification == null )
            {
                Console.WriteLine( "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName );
                return;
            }

            var ispecifiesOfflineDevice = OfflineDevicesConfig.CreateConfiguration( danteDeviceClassification );
            // The new configuration is printed through its string form, which is whatever the
            // returned object's ToString produces.
            Console.WriteLine( "Prepared new offline device configuration {0}.", ispecifiesOfflineDevice );
        }

        private const String ClassificationArgument = "classification";
    }
}
