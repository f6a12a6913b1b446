/*
 * Provides the PREPare diagnostics command, which creates a new offline device configuration from
 * a device classification name. The handler reads the single classification argument and resolves
 * it to a Dante device classification. It asks the inherited OfflineDevicesConfig import to create
 * a configuration only when that resolution succeeds. It then prints the result.
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion // Using Directives

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// A diagnostics command to prepare a new offline device configuration.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProcessDesignerEditorSerializer : ReferenceStackEditorSerializer, IOfflineSetupCommand
    {
        #region Construction

        /// <summary>
        /// Nothing is set here; the base constructor takes the shared driver lookup, and
        /// OfflineDevicesConfig is filled in later by MEF, so the handler depends on composition
        /// having finished.
        /// </summary>
        public ProcessDesignerEditorSerializer()
        {
            
        } // End Construction

        #endregion // Construction
        #region IOfflineSetupCommand

        /// <summary>
        /// Called by the OfflineSetup command level when its imports are satisfied; the returned
        /// command is added there.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            // The mandatory argument is declared under classificationArg, and the handler reads it
            // back under the same name, so the two must stay in step.
            return new Cmd
            (
                "PREPare",
                "Prepares a new offline device configuration with a specified device contract.",
                HandlePrepare,
                new MandatoryArgument
                (
                    classificationArg,
                    "Name (full or partial) of the device classification to form the linking " +
                    "contract of the offline configuration."
                )
            );
        } // End CmdBase IOfflineSetupCommand.BuildCmd()        

        #endregion // IOfflineSetupCommand

        #region Private Member Methods

        // We've been provided with a device classification name.
        private void HandlePrepare(UserArgumentValues args)
        {
            string dcName;
            // If no value is obtained, the handler returns without printing anything of its own.
            if (!args.GetValueForArgument(classificationArg, out dcName))
            {
                return;
            }

            // A failed resolution is detected by comparing the result with the type's default
            // value.
            DanteDeviceClassification dc =
                DeviceClassificationsResolver.ResolveNameToClassification(dcName, true);
            if (dc == default(DanteDeviceClassification))
            {
                Console.WriteLine
                (
                    "Failed to resolve a valid Dante device classification from \"{0}\".",
                    dcName
                );
                // Returning here means no configuration is created for an unresolvable name.
                return;
            }

            // Creation happens only after a classification resolved; the new configuration is
            // printed below through its string form.
            ISpecifiesOfflineDevice offlineDevice = OfflineDevicesConfig.CreateConfiguration(dc);
            Console.WriteLine
            (
                "Prepared new offline device configuration {0}.",
                offlineDevice
            );

        } // End void HandlePrepare( UserArgumentValues args )

        #endregion // Private Member Methods
        #region Private Data Members

        /// <summary>
        /// The name of the classification argument.
        /// </summary>
        const string classificationArg = "classification";

        #endregion // Private Data Members
    } // End class ProcessDesignerEditorSerializer

} // End namespace TempestDante.IODevice.OfflineSetup.Diagnostics
