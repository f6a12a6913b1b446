/*
 * Console command PREPare, which creates a new offline configuration. It resolves the
 * classification argument to a Dante device classification and passes it to CreateConfiguration on
 * the imported store. It then prints the new configuration, or prints why it could not create one.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;

    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PrepareConfigurationCommand : OfflineConfigurationCommandBase, IOfflineSetupCommand
    {
        private const string ClassificationArg = "classification";

        public PrepareConfigurationCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("PREPare",
                           "Prepares a new offline device configuration with a specified device contract.",
                           Execute,
                           new MandatoryArgument(ClassificationArg, "Name (full or partial) of the device classification to form the linking contract of the offline configuration."));
        }

        /// <summary>
        /// No configuration is created unless the classification resolves to a value that is not
        /// null. The help text says a full or partial name is accepted.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            string classificationName;
            if (!args.GetValueForArgument(ClassificationArg, out classificationName))
                return;

            var classification = DeviceClassificationsResolver.ResolveNameToClassification(classificationName, true);
            if (classification == null)
            {
                Console.WriteLine("Failed to resolve a valid Dante device classification from \"{0}\".", (object)classificationName);
                return;
            }

            ISpecifiesOfflineDevice configuration = OfflineDevicesConfig.CreateConfiguration(classification);
            // The configuration is formatted through its own string conversion.
            Console.WriteLine("Prepared new offline device configuration {0}.", (object)configuration);
        }
    }
}
