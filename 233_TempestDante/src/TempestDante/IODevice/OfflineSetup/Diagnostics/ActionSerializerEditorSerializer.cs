#region Using Directives

using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion // Using Directives

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// A diagnostics command to replace the device assignment of an offline device configuration.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActionSerializerEditorSerializer : ReferenceStackEditorSerializer, IOfflineSetupCommand
    {
        #region Construction

        /// <summary>
        /// There are no constructor dependencies, because the provider and the driver lookup both
        /// come from the base class.
        /// </summary>
        public ActionSerializerEditorSerializer()
        {
            
        } // End Construction

        #endregion // Construction
        #region IOfflineSetupCommand

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd
            (
                "REASSIGN",
                "Replaces the assignment at a given offline device configuration.",
                HandleReassign,
                new MandatoryArgument
                (
                    containerDisposed,
                    "Name of the Dante device to be reassigned."
                ),
                new MandatoryArgument
                (
                    cancelAvailable,
                    "UID (int) of the offline device configuration at which an assignment " +
                    "is to be replaced."
                )
            );
        } // End CmdBase IOfflineSetupCommand.BuildCmd()

        #endregion // IOfflineSetupCommand

        #region Private Member Methods

        // We've been provided with the name of a device and the UID of an offline device
        // configuration.
        private void HandleReassign(UserArgumentValues args)
        {
            // The device is resolved before the UID, so a bad device name is reported even when
            // the UID is also bad.
            DanteDeviceDriver driver = ResolveDeviceDriver(args);
            if (driver == null)
            {
                return;
            }

            ISpecifiesOfflineDevice odc = ResolveOfflineDeviceConfiguration(args);
            if (odc == null)
            {
                return;
            }

            // Check to ensure that this device is not already assigned somewhere, otherwise there
            // will be complications should that device come online again.
            ISpecifiesOfflineDevice odcCheck =
                OfflineDevicesConfig.GetOfflineDeviceConfiguration(driver);
            // One device may be linked to at most one configuration. The command refuses instead
            // of moving an existing link.
            if (odcCheck != null)
            {
                Console.WriteLine
                (
                    "Failed: specified device is already assigned at {0}.",
                    odcCheck.Uid
                );
                return;
            }

            // We're good to go, change that assignment.
            if (!OfflineDevicesConfig.ReassignConfiguration(odc.Uid, driver))
            {
                // The target's UID comes from the configuration that was resolved, not from the
                // raw input, so it is already known to exist.
                Console.WriteLine
                (
                    "Failed to change link at offline device configuration {0}.",
                    odc.Uid
                );
                return;
            }

            // We're done here; basic information about what we've done is in order.
            Console.WriteLine
            (
                "Configured device with offline device configuration {0}.",
                odc.Uid
            );
            return;
        } // End void HandleReassign( UserArgumentValues args )

        #endregion // Private Member Methods
    } // End class ActionSerializerEditorSerializer

} // End namespace TempestDante.IODevice.OfflineSetup.Diagnostics
