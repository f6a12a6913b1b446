/*
 * Provides the PREPare command, which creates a new offline device configuration whose link
 * contract is a Dante device classification. Execute reads the classification name, which may be
 * full or partial, and resolves it through DeviceClassificationsResolver. If nothing resolves, it
 * stops with a message. Otherwise it asks the inherited OfflineDevicesConfig to create the
 * configuration and prints what it returns.
 */
extern alias TempestDante_IODevice_OfflineSetup;

using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using TempestDante_IODevice_OfflineSetup::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class PrepareConfigurationCommand : OfflineSetupCommandBase,
                                                        IOfflineSetupCommand
    {
        /// <summary>
        /// Used both for declaring the argument and for reading its value back, so both uses must
        /// agree.
        /// </summary>
        private const string ClassificationArgument = "classification";

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("PREPare",
                           "Prepares a new offline device configuration with a specified device contract.",
                           Execute,
                           new MandatoryArgument(ClassificationArgument,
                                                 "Name (full or partial) of the device classification to form the linking contract of the offline configuration."));
        }

        private void Execute(UserArgumentValues args)
        {
            string name;

            if (!args.GetValueForArgument(ClassificationArgument,
                                          out name))
                return;

            // A null result means the text matched no Dante device classification, and the early
            // return below means no configuration is created in that case.
            DanteDeviceClassification dc = DeviceClassificationsResolver.ResolveNameToClassification(name, true);

            if (dc == null)
            {
                Console.WriteLine("Failed to resolve a valid Dante device classification from \"{0}\".",
                                  name);
                return;
            }

            // The new configuration is printed through its string form.
            ISpecifiesOfflineDevice wasCreated = OfflineDevicesConfig.CreateConfiguration(dc);
            Console.WriteLine("Prepared new offline device configuration {0}.",
                              wasCreated);
        }
    }
}
