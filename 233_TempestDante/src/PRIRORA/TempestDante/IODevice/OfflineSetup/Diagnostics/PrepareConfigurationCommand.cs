/*
 * Adds a PREPare console command that creates a new offline device configuration. It resolves a
 * full or partial classification name to a Dante device classification and passes that
 * classification to the imported configuration service as the configuration's contract. Both an
 * unresolved name and the created configuration are reported on the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PrepareConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        private const string ClassificationArgument = "classification";

        public PrepareConfigurationCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("PREPare",
            "Prepares a new offline device configuration with a specified device contract.",
            Prepare,
            new MandatoryArgument(ClassificationArgument, "Name (full or partial) of the device classification to form the linking contract of the offline configuration."));
        }

        private void Prepare(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(ClassificationArgument, out string name)) return;

            // A null result means no classification could be resolved from the name, and the
            // handler stops before creating anything.
            var classification = DeviceClassificationsResolver.ResolveNameToClassification(name, true);

            if (classification == null)
            {
                Console.WriteLine("Failed to resolve a valid Dante device classification from \"{0}\".", name);
                return;
            }

            var configuration = OfflineDevicesConfig.CreateConfiguration(classification);

            // The new configuration is printed using its own string form.
            Console.WriteLine("Prepared new offline device configuration {0}.", configuration);
        }
    }
}
