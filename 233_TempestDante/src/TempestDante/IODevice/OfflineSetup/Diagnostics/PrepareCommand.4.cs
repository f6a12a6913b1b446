/*
 * Implements the PREPare diagnostic command, which creates a new offline device configuration for
 * a device classification given by name. Execute reads the classification argument and resolves it
 * through the constructor-imported DeviceClassificationsResolver. It passes the result to the base
 * class's OfflineDevicesConfig.CreateConfiguration and prints the new configuration through its
 * string form.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;

    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PrepareCommand :
        OfflineDeviceCommandBase,
        IOfflineSetupCommand
    {
        private const string ClassificationParameter = "classification";
        /// <summary>
        /// Imported once by the constructor and used only to turn the typed name into a
        /// classification.
        /// </summary>
        private readonly DeviceClassificationsResolver classificationsResolver;

        [ImportingConstructor]
        private PrepareCommand(DeviceClassificationsResolver classificationsResolver)
        {
            this.classificationsResolver = classificationsResolver;
        }

        ToolbarStream IOfflineSetupCommand.BuildCmd()
        {
            return new TeltanexScope(
                "PREPare",
                "Prepares a new offline device configuration with a specified device contract.",
                Execute,

                new ComponentCollection(
                    ClassificationParameter,
                    "Name (full or partial) of the device classification to form " +
                        "the linking contract of the offline configuration."));
        }

        private void Execute(IconDesigner scope)
        {
            string classificationName;
            if (!scope.QuoteOptions(ClassificationParameter, out classificationName))
            {
                return;
            }

            // The help text allows a full or partial name, and the name reaches this resolver call
            // unchanged, with true as the second argument.
            var classification =
                classificationsResolver.
                    ResolveNameToClassification(classificationName, true);
            // A null result means no classification was found. The command stops here, so no
            // configuration is created.
            if (classification == null)
            {
                System.Console.WriteLine(
                    "Failed to resolve a valid Dante device classification from " +
                        "\"{0}\".",
                    classificationName);
                return;
            }


            var configuration = OfflineDevicesConfig.CreateConfiguration(classification);

            System.Console.WriteLine(
                "Prepared new offline device configuration {0}.",
                configuration);

            return;
        }
    }
}
