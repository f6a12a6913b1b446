/*
 * Registers the PREPare command, which creates a new offline device configuration whose linking
 * contract is a Dante device classification chosen by name. Execute resolves the classification
 * argument and stops with a message if nothing matches. Otherwise it asks OfflineDevicesConfig to
 * create the configuration and prints the value that comes back.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using System;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PrepareCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        private const string ClassificationArgument = "classification";

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("PREPare", "Prepares a new offline device configuration with a specified device contract.", Execute,
            new MandatoryArgument(ClassificationArgument, "Name (full or partial) of the device classification to form the linking contract of the offline configuration."));
        }

        private void Execute(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(ClassificationArgument, out string dir))
            {
                return;
            }

            // The help text allows a full or partial name. A null result means no classification
            // could be resolved from it.
            var classification = PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.DeviceClassificationsResolver.ResolveNameToClassification(dir, true);
            if (classification == null)
            {
                Console.WriteLine("Failed to resolve a valid Dante device classification from \"{0}\".", dir);
                return;
            }

            // The second argument is passed as null. The returned value is printed as it is, so
            // its string form decides what the message shows.
            var result = OfflineDevicesConfig.CreateConfiguration(classification, null);
            Console.WriteLine("Prepared new offline device configuration {0}.", result);
        }
    }
}
