/*
 * Defines the REASSIGN command, which points an existing offline configuration at a different
 * Dante device. The device name is resolved first and the UID second; if the device fails to
 * resolve, the UID is never examined. A device that is already assigned to any configuration is
 * refused. Only then is ReassignConfiguration called, and its boolean result chooses the success
 * or failure message.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IOfflineSetupCommand ) )]
    internal sealed class ReassignCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        public ReassignCommand() {
        }

        #region IOfflineSetupCommand

        /// <summary>
        /// The device comes before the UID in the declared argument order.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd() {
            return new Cmd( "REASSIGN", "Replaces the assignment at a given offline device configuration.", Execute,
                new MandatoryArgument( OfflineSetupCommandBase.DeviceArgument, "Name of the Dante device to be reassigned." ),
                new MandatoryArgument( OfflineSetupCommandBase.UidArgument, "UID (int) of the offline device configuration at which an assignment is to be replaced." )
            );
        }

        #endregion

        private void Execute( UserArgumentValues arguments ) {
            // The helper prints its own failure message, so this method simply returns on null.
            DanteDeviceDriver deviceDriver = GetDeviceDriver( arguments );

            if( deviceDriver == null )
                return;

            // The helper prints its own failure message for an unknown configuration; a missing or
            // unparsable UID returns null without one.
            ISpecifiesOfflineDevice offlineDevice = GetOfflineDevice( arguments );

            if( offlineDevice == null )
                return;

            // The check covers every configuration, including the target one; for example, a
            // device already at UID 3 that is reassigned to 3 is refused with "already assigned at
            // 3".
            ISpecifiesOfflineDevice assignment = OfflineDevicesConfig.GetOfflineDeviceConfiguration( deviceDriver );

            if( assignment != null ) {
                Console.WriteLine( "Failed: specified device is already assigned at {0}.", assignment.Uid );
                return;
            }

            // The Uid of the resolved configuration is used here rather than the raw argument.
            if( !OfflineDevicesConfig.ReassignConfiguration( offlineDevice.Uid, deviceDriver ) ) {
                Console.WriteLine( "Failed to change link at offline device configuration {0}.", offlineDevice.Uid );
                return;
            }

            Console.WriteLine( "Configured device with offline device configuration {0}.", offlineDevice.Uid );
        }
    }
}
