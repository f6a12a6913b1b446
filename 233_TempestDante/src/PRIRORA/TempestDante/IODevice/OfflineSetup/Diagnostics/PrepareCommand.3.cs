/*
 * Creates a new offline device configuration from a classification name the user types. Execute
 * resolves the name through the imported DeviceClassificationsResolver, which accepts full or
 * partial names according to the argument help. If no classification comes back, it prints a
 * failure and stops. Otherwise it asks the inherited OfflineDevicesConfig to create a
 * configuration with that classification as its contract.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;

    using System.ComponentModel.Composition;

    using UtilsLib;

    using Implementation;

    /// <summary>
    /// The command for making a new offline device configuration.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PrepareCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        private const string ClassificationArgs = "classification";

        /// <summary>
        /// This resolver comes in through the private importing constructor, while the store used
        /// below is a base-class property that MEF sets after construction.
        /// </summary>
        private readonly DeviceClassificationsResolver _classificationsResolver;

        [ImportingConstructor]
        private PrepareCommand(DeviceClassificationsResolver classificationsResolver) => _classificationsResolver = classificationsResolver;

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            var cmdBase = new Cmd("PREPare", "Prepares a new offline device configuration with a specified device contract.", Execute);
            cmdBase.AddArgument(new MandatoryArgument(ClassificationArgs, "Name (full or partial) of the device classification to form the linking contract of the offline configuration."));

            return cmdBase;
        }

        private void Execute(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(ClassificationArgs, out string desc))
                return;

            var dc = _classificationsResolver.ResolveNameToClassification(desc, true);

            if (null == dc)
            {
                Console.WriteLine("Failed to resolve a valid Dante device classification from \"{0}\".", desc);
                return;
            }

            // Whatever CreateConfiguration returns is printed through its string form.
            var ret = OfflineDevicesConfig.CreateConfiguration(dc);

            Console.WriteLine("Prepared new offline device configuration {0}.", ret);
        }
    }
}
