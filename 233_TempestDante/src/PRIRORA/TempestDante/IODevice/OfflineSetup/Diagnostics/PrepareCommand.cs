/*
 * Provides the PREPare diagnostic command, which creates a new offline device configuration from a
 * device classification name. The command is exported as a shared IOfflineSetupCommand, and the
 * OfflineSetup command level adds whatever BuildCmd returns. When the command runs, the handler
 * reads the classification argument and resolves it to a Dante device classification. It then has
 * the offline configuration source, imported by the base type, create the configuration and print
 * it.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// An instance of this type is the command to be registered with the
    /// <see cref="ICmdInputMediator"/> to
    /// prepare a new offline device configuration.
    /// </summary>
    [Export(typeof (IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PrepareCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// The keyword of the "classification".
        /// </summary>
        private const string ClassificationKeyword = "classification";

        /// <summary>
        /// Constructs the command using composition.
        /// </summary>
        public PrepareCommand()
        {
        }

        #region IOfflineSetupCommand

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return
                new Cmd("PREPare",
                    "Prepares a new offline device configuration with a specified device contract.",
                    HandleCommand,
                    new MandatoryArgument(ClassificationKeyword,
                        "Name (full or partial) of the device classification to form the linking contract of the offline configuration."));
        }

        private void HandleCommand(UserArgumentValues argumentValues)
        {
            string d;
            // With no value for the classification argument, the handler returns and prints
            // nothing.
            if (!argumentValues.GetValueForArgument(ClassificationKeyword, out d))
                return;

            // The help text allows a full or partial name, so the text typed is passed to the
            // resolver as it stands.
            var deviceClassification = DeviceClassificationsResolver.ResolveNameToClassification(d, true);
            // An unresolved name stops here, before any configuration is created.
            if (deviceClassification == null)
            {
                Console.WriteLine("Failed to resolve a valid Dante device classification from \"{0}\".", d);
                return;
            }

            // The second argument is null, so the configuration is made from the classification
            // alone. The result is printed through its own string form.
            var deviceConfiguration = OfflineDevicesConfig.CreateConfiguration(deviceClassification, null);
            Console.WriteLine("Prepared new offline device configuration {0}.", deviceConfiguration);
        }

        #endregion
    }
}
