/*
 * Defines the REASSIGN console command, which links a named Dante device to an existing offline
 * device configuration. Execute uses the base class helpers to resolve the device first and the
 * configuration second, and it stops at the first null. It then refuses a device that already has
 * a configuration before calling ReassignConfiguration with the configuration's UID.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;

    [ PartCreationPolicy( CreationPolicy.Shared )]
    [ Export( typeof( IOfflineSetupCommand )) ]
    internal sealed class ReassignConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return ( new Cmd( "REASSIGN", 
                              "Replaces the assignment at a given offline device configuration.",
                              Execute, 
                              new MandatoryArgument( DeviceArgument,
                                                     "Name of the Dante device to be reassigned." ),
                              new MandatoryArgument( UidArgument,
                                                     "UID (int) of the offline device configuration at which an assignment is to be replaced." )));
        }

        private void Execute( UserArgumentValues arguments )
        {
            var danteDeviceDriver = GetDeviceDriverFromArguments( arguments );

            if ( danteDeviceDriver == null )
            {
                return;
            }

            var offlineDeviceConfiguration = GetConfigurationFromArguments( arguments );

            if ( offlineDeviceConfiguration == null )
            {
                return;
            }

            // This check covers every configuration, so a device that is already assigned at the
            // target UID is refused too rather than reassigned to the same place.
            var existingConfiguration = OfflineDevicesConfig.GetOfflineDeviceConfiguration( danteDeviceDriver );

            if ( existingConfiguration != null )
            {
                Console.WriteLine( "Failed: specified device is already assigned at {0}.", existingConfiguration.Uid );
                return;
            }

            // The UID passed on comes from the configuration found above rather than being parsed
            // again from the arguments.
            if ( !OfflineDevicesConfig.ReassignConfiguration( offlineDeviceConfiguration.Uid, danteDeviceDriver ))
            {
                Console.WriteLine( "Failed to change link at offline device configuration {0}.", offlineDeviceConfiguration.Uid );
                return;
            }

            Console.WriteLine( "Configured device with offline device configuration {0}.", offlineDeviceConfiguration.Uid );
        }
    }
}
