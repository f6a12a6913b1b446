/*
 * Implements the Devices command, which prints the offline device configurations as a table.
 * Optional switches narrow the list: one keeps only configurations that are not networked, and one
 * keeps those whose contract classification name contains a given text. The shared table printer
 * in ToolbarManagerConditionInfo renders the result, in verbose or summary form.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	/// <summary>
	/// Offline setup diagnostic command.
	/// </summary>
	[Export(typeof(IOfflineSetupCommand)), PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class EditorTableConditionInfo : IOfflineSetupCommand
	{
		/// <summary>
		/// These strings are the long names of the switches and are also the keys used to read them
		/// back from the parsed arguments.
		/// </summary>
		private const string verboseArgument = "verbose";
		private const string emptyArgument = "empty";
		private const string contractArgument = "contract";

		private readonly IConfiguresOfflineDevices offlineDevices;

		/// <summary>
		/// Exportable constructor.
		/// </summary>
		/// <param name="offlineDevices">Offline device configurations.</param>
		[ImportingConstructor]
		private EditorTableConditionInfo(IConfiguresOfflineDevices offlineDevices)
		{
			this.offlineDevices = offlineDevices;
		}

		#region Implementation of IOfflineSetupCommand

		CmdBase IOfflineSetupCommand.BuildCmd()
		{
			return new Cmd(
				"Devices",
				"Prints information about Dante device assignments.",
				PrintDevices,
				new SwitchArgument('v', EditorTableConditionInfo.verboseArgument, "Print verbose information rather than a summary."),
				new SwitchArgument('p', EditorTableConditionInfo.emptyArgument, "Filter by only those that are placeholder devices, i.e. not networked."),
				new SwitchValueArgument('c', EditorTableConditionInfo.contractArgument, "Filter by those that have a specified device contract."));
		}

		#endregion

		/// <summary>
		/// Prints the offline device configurations, filtered as specified by the command line arguments.
		/// </summary>
		/// <param name="arguments">Command line arguments.</param>
		private void PrintDevices(UserArgumentValues arguments)
		{
			// The filter object is created first so that its Contract field can receive the switch
			// value directly as an out argument.
			ContractFilter filter = new ContractFilter();
			bool verbose = arguments.ArgumentIsPresent(EditorTableConditionInfo.verboseArgument);
			// The filters below are deferred Where clauses, so nothing is enumerated until the
			// table is printed.
			var configs = this.offlineDevices.AllOfflineDeviceConfigurations.AsEnumerable();

			if (arguments.ArgumentIsPresent(EditorTableConditionInfo.emptyArgument))
			{
				configs = configs.Where(config => !config.IsNetworked);
			}

			// The contract filter is applied only when the switch carries a value; both filters
			// can stack, keeping configurations that are not networked and match the contract.
			if (arguments.GetValueForArgument(EditorTableConditionInfo.contractArgument, out filter.Contract))
			{
				configs = configs.Where(filter.Matches);
			}

			ToolbarManagerConditionInfo.ReplaceControl(configs, verbose);
		}

		/// <summary>
		/// Accessibility workaround for anonymous method.
		/// </summary>
		private sealed class ContractFilter
		{
			public string Contract;

			/// <summary>
			/// Matching is a case-insensitive substring test on the classification name; for
			/// example "mic" matches "Stage Mic Box".
			/// </summary>
			public bool Matches(ISpecifiesOfflineDevice config)
			{
				return config.DeviceLink.Contract.DeviceClassification.Name.ToLower().Contains(this.Contract.ToLower());
			}
		}
	}
}
