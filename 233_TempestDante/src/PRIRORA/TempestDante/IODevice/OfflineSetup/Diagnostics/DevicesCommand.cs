using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// An instance of this type is the command to be registered with the
    /// <see cref="ICmdInputMediator"/> to
    /// print out all offline devices.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IOfflineSetupCommand))]
    internal sealed class DevicesCommand : IOfflineSetupCommand
    {
        /// <summary>
        /// The keyword of the "verbose" argument.
        /// </summary>
        private const string VerboseKeyword = "verbose";

        /// <summary>
        /// The keyword for the "empty" argument.
        /// </summary>
        private const string EmptyKeyword = "empty";

        /// <summary>
        /// The keyword for the "contract" argument.
        /// </summary>
        private const string ContractKeyword = "contract";

        /// <summary>
        /// The device configuration source.
        /// </summary>
        private readonly IConfiguresOfflineDevices offlineDevicesConfig;

        /// <summary>
        /// Constructs the command using composition.
        /// </summary>
        /// <param name="offlineDevicesConfig">source of offline device configurations.</param>
        [ImportingConstructor]
        private DevicesCommand(IConfiguresOfflineDevices offlineDevicesConfig)
        {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        #region IOfflineSetupCommand

        /// <summary>
        /// Switches: -v turns on verbose output, -p keeps only non-networked placeholders, and -c
        /// takes a value to match against the contract name.
        /// </summary>
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("Devices", "Prints information about Dante device assignments.",
                HandleCommand,
                new SwitchArgument('v', VerboseKeyword, "Print verbose information rather than a summary."),
                new SwitchArgument('p', EmptyKeyword,
                    "Filter by only those that are placeholder devices, i.e. not networked."),
                new SwitchValueArgument('c', ContractKeyword, "Filter by those that have a specified device contract.")
            );
        }

        /// <summary>
        /// Performs command handling.
        /// </summary>
        /// <param name="argumentValues">command argument values.</param>
        private void HandleCommand(UserArgumentValues argumentValues)
        {
            // The filter object holds the text from -c so that its Matches method can be passed
            // directly to Where.
            var contractFilter = new ContractFilter();

            var argumentIsPresent = argumentValues.ArgumentIsPresent(VerboseKeyword);
            // The query is built lazily; filters are added in order and run only when the printer
            // enumerates it.
            var source = offlineDevicesConfig.AllOfflineDeviceConfigurations.AsEnumerable();

            // -p keeps only configurations that are not networked.
            if (argumentValues.ArgumentIsPresent(EmptyKeyword))
                source = source.Where(o => !o.IsNetworked);

            // The out parameter writes straight into the filter's Text field, so the filter is set
            // only when -c has a value.
            if (argumentValues.GetValueForArgument(ContractKeyword, out contractFilter.Text))
                source = source.Where(contractFilter.Matches);

            OfflineDeviceConfigurationPrinter.Print(source, argumentIsPresent);
        }

        #endregion

        /// <summary>
        /// A class to find classifications with a certain text in their names.
        /// </summary>
        private sealed class ContractFilter
        {
            /// <summary>
            /// The filter string.
            /// </summary>
            public string Text;

            /// <summary>
            /// Takes the <see cref="ISpecifiesOfflineDevice"/> and yields <c>true</c> if its
            /// device classification name contains the filter string, otherwise yield <c>false</c>.
            /// </summary>
            /// <param name="configuration">the configuration.</param>
            /// <returns><c>true</c> or <c>false</c>.</returns>
            internal bool Matches(ISpecifiesOfflineDevice configuration)
            {
                // Matching is a case-insensitive substring test; for example, the text "amp"
                // matches the classification name "PowerAmp4".
                return configuration.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains(Text.ToLower());
            }
        }
    }
}
