/*
 * Defines further offline-setup console commands, each exported through MEF as an
 * IOfflineSetupCommand whose BuildCmd returns a Cmd that declares its arguments and binds a
 * private Execute handler. Handlers read the parsed argument values and call the offline-device
 * configuration service. They get that service either from OfflineSetupCommandBase, whose helpers
 * also resolve UIDs and device names, or through an importing constructor. Commands that change
 * configurations report each outcome on the console, while the listing commands only read data and
 * pass it to a tabulator.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.EnumerableExtensions;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Prepares a new offline device configuration.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class PrepareConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// Argument key shared by the Cmd definition and the lookup in Execute, so both must use
        /// the same string.
        /// </summary>
        private const string classificationName = "classification";

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("PREPare", "Prepares a new offline device configuration with a specified device contract.", Execute,
                           new MandatoryArgument(classificationName,
                                                 @"Name (full or partial) of the device classification to form the linking contract of the offline configuration."));
        }

        private void Execute(UserArgumentValues args)
        {
            string classificationRequested;
            if (!args.GetValueForArgument(classificationName, out classificationRequested))
                return;

            // The help text promises full or partial names; a null result means nothing matched,
            // and the command stops before any configuration is created.
            var contract = DeviceClassificationsResolver.ResolveNameToClassification(classificationRequested, true);
            if (contract == null)
            {
                System.Console.WriteLine($@"Failed to resolve a valid Dante device classification from ""{classificationRequested}"".");
                return;
            }

            // default(Capabilities) is passed rather than a real capability set; the returned
            // configuration is printed through its string form.
            var updates = OfflineDevicesConfig.CreateConfiguration(contract, (Capabilities)default);
            System.Console.WriteLine($@"Prepared new offline device configuration {updates}.");
        }
    }

    /// <summary>
    /// Prints information about offline device configurations and their device assignments.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class DevicesCommand : IOfflineSetupCommand
    {
        private const string verboseName = "verbose";

        /// <summary>
        /// The placeholder filter is registered under the name "empty" with the short form 'p';
        /// Execute checks it by this constant, not by the letter.
        /// </summary>
        private const string placeholdersName = "empty";

        private const string contractName = "contract";

        private readonly IConfiguresOfflineDevices offlineDevicesConfig;

        /// <summary>
        /// This class does not derive from OfflineSetupCommandBase, so the configuration service
        /// arrives only through this importing constructor.
        /// </summary>
        [ImportingConstructor]
        private DevicesCommand(IConfiguresOfflineDevices offlineDevicesConfig)
        {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            // Every argument is an optional switch; with none given, all configurations are
            // printed in summary form.
            return new Cmd("Devices", "Prints information about Dante device assignments.", Execute,
                           new SwitchArgument('v', verboseName, "Print verbose information rather than a summary."),
                           new SwitchArgument('p', placeholdersName, "Filter by only those that are placeholder devices, i.e. not networked."),
                           new SwitchValueArgument('c', contractName, "Filter by those that have a specified device contract."));
        }

        private void Execute(UserArgumentValues args)
        {
            var verbose = args.ArgumentIsPresent(verboseName);
            // The filters below are composed lazily with Where and run only when the printer
            // enumerates, so when both are given a configuration must pass both.
            var configurations = offlineDevicesConfig.AllOfflineDeviceConfigurations.AsEnumerable();

            if (args.ArgumentIsPresent(placeholdersName))
                configurations = configurations.Where(config => !config.IsNetworked);

            string contract;
            // Matching is a case-insensitive substring test, because both sides are lowercased;
            // e.g. "-c amp" keeps a configuration whose classification name is "Amplifier".
            if (args.GetValueForArgument(contractName, out contract))
                configurations = configurations.Where(config => config.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains(contract.ToLower()));

            // With verbose set, the printer adds its extra columns such as device id, ever
            // networked and input/output counts.
            OfflineDeviceConfigurationsPrinter.Print(configurations, verbose);
        }
    }

    /// <summary>
    /// Unmakes an existing assignment at an offline device configuration.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class DeassignConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DEASSIGN", "Unmakes an existing assignment between an offline configuration and a device.", Execute,
                           new MandatoryArgument(uidName, "UID (int) of the offline device configuration at which an assignment is to be unmade."));
        }

        private void Execute(UserArgumentValues args)
        {
            int uid;
            if (!args.GetInt32ValueForArgument(uidName, out uid))
                return;

            // Short-circuit order matters: the range checks run before the cast, so
            // DeassignConfiguration only ever gets a UID in 0..65535; e.g. 70000 prints the
            // failure without any call instead of being wrapped to UID 4464.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !OfflineDevicesConfig.DeassignConfiguration((ushort)uid))
                System.Console.WriteLine($@"Failed to unmake any assignment with UID {uid}.");
            else
                System.Console.WriteLine($@"Unmade assignment at {uid}.");
        }
    }

    /// <summary>
    /// Explicitly configures an offline device.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class ReassignConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("REASSIGN", "Replaces the assignment at a given offline device configuration.", Execute,
                           new MandatoryArgument(deviceName, "Name of the Dante device to be reassigned."),
                           new MandatoryArgument(uidName, "UID (int) of the offline device configuration at which an assignment is to be replaced."));
        }

        private void Execute(UserArgumentValues args)
        {
            // The base helper prints its own failure message, so these early returns add nothing
            // further to the output.
            var driver = ResolveDeviceDriver(args);
            if (driver == null)
                return;

            var offlineDeviceConfiguration = ResolveOfflineDeviceConfiguration(args);
            if (offlineDeviceConfiguration == null)
                return;

            // A device already held by any configuration is refused, even when it sits at the
            // target UID, so a device never ends up assigned at two configurations through this
            // command.
            var existing = OfflineDevicesConfig.GetOfflineDeviceConfiguration(driver);
            if (existing != null)
            {
                System.Console.WriteLine($@"Failed: specified device is already assigned at {existing.Uid}.");
                return;
            }

            // The driver replaces whatever link the target configuration currently holds; false
            // means the service declined the change.
            if (!OfflineDevicesConfig.ReassignConfiguration(offlineDeviceConfiguration.Uid, driver))
            {
                System.Console.WriteLine($@"Failed to change link at offline device configuration {offlineDeviceConfiguration.Uid}.");
                return;
            }

            System.Console.WriteLine($@"Configured device with offline device configuration {offlineDeviceConfiguration.Uid}.");
        }
    }

    /// <summary>
    /// Lists information about supported device classifications.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class SupportedContractsCommand : IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("SupportedContracts", "Prints all supported device link contracts.", Execute);
        }

        /// <summary>
        /// Takes no arguments, matching a Cmd declared without any argument definitions.
        /// </summary>
        private void Execute()
        {
            // Builds a three-column table of name, model ids and a generic check mark over every
            // classification the singleton provider reports, then prints it in one write.
            System.Console.WriteLine(new Tabulator<DanteDeviceClassification>(new ColumnDefinition<DanteDeviceClassification>(@"name", contract => contract.Name),
                                                                              new ColumnDefinition<DanteDeviceClassification>(@"model ids",
                                                                                                                              contract => contract.ModelIds.AsString()),
                                                                              new ColumnDefinition<DanteDeviceClassification>(@"generic", contract => contract.IsGeneric.ToCheckMarkString()))
                                        .Tabulate(SupportedDeviceClassificationsProvider.Instance.AllSupportedDeviceClassifications));
        }
    }
}
