/*
 * Creates a new offline device configuration from a device classification named by the user.
 * Execute resolves the classification argument through the injected DeviceClassificationsResolver,
 * stops with a message when nothing resolves, and otherwise asks the inherited
 * OfflineDevicesConfig to create the configuration and prints the result. The resolver arrives
 * through the constructor, while OfflineDevicesConfig is a MEF property import set after
 * construction, so it is used only inside Execute.
 */
using System.ComponentModel.Composition;
using System;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Provides a command to interact with Tempest Dante I/O device configurations when
    /// no devices are networked.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]    
    sealed class PrepareCommand :
        OfflineSetupCommandBase,
        IOfflineSetupCommand
    {
        const string ClassificationArgumentName = "classification";

        /// <summary>
        /// The classifications resolver object.
        /// </summary>
        readonly DeviceClassificationsResolver classificationsResolver;

        [ImportingConstructor]
        PrepareCommand(
            DeviceClassificationsResolver classificationsResolver)
        {
            this.classificationsResolver = classificationsResolver;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            const string name = "PREPare";

            const string description =
                "Prepares a new offline device configuration with a specified device contract.";

            CmdArgsDelegate handler = Execute;

            var arguments = new Argument[1]
            {
                new MandatoryArgument(
                    ClassificationArgumentName,
                    "Name (full or partial) of the device classification to form the linking contract of the offline configuration.")
            };

            return new Cmd(
                name,
                description,
                handler,
                arguments);
        }

        void Execute(UserArgumentValues arguments)
        {
            string classificationName;

            // If the mandatory argument yields no value, Execute returns without printing a
            // message of its own.
            if (!arguments.GetValueForArgument(ClassificationArgumentName, out classificationName))
                return;

            var classification = classificationsResolver.ResolveNameToClassification(
                classificationName,
                true);

            // A null classification means the full or partial name matched nothing, so no
            // configuration is created.
            if (classification == null)
            {
                Console.WriteLine(
                    "Failed to resolve a valid Dante device classification from \"{0}\".",
                    classificationName);

                return;
            }

            var offlineDevice = OfflineDevicesConfig.CreateConfiguration(classification);

            // The new configuration is formatted through {0}, so the message shows whatever its
            // string form gives.
            Console.WriteLine(
                "Prepared new offline device configuration {0}.",
                offlineDevice);
        }
    }
}
