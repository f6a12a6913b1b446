using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace DualDomainRouting
{
	/// <summary>
	/// <para>
	/// Private command utility that sets the command to display the configured devices.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="ICommand" />
	/// 
	[Export(typeof (ICommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DatabaseOptions : ICommand
	{
		private readonly ConfiguredDevicesReporter _configuredDevicesReporter;

		private const string VerboseLabel = "verbose";

		/// <summary>
		/// <para>
		/// Initializes a new instance of the <see cref="DatabaseOptions"/> class.
		/// </para>
		/// </summary>
		/// 
		/// <param name="configuredDevicesReporter">
		/// <para>
		/// The reporter that exposes the configured devices.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="ConfiguredDevicesReporter" />
		/// 
		[ImportingConstructor]
		private DatabaseOptions(ConfiguredDevicesReporter configuredDevicesReporter)
		{
			_configuredDevicesReporter = configuredDevicesReporter;
		}

		/// <summary>
		/// A new Cmd is built on every read of this property.
		/// </summary>
		public CmdBase Cmd => new Cmd("Devices", "List configured devices.", this.ListDevices,
			new SwitchArgument('v', VerboseLabel, "Display verbose information rather than a summary."));

		/// <summary>
		/// <para>
		/// Action that will be performed when the command is executed.
		/// </para>
		/// </summary>
		/// 
		/// <param name="argvals">
		/// <para>
		/// The command line parameters for the command to be executed.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="UserArgumentValues"/>
		/// 
		private void ListDevices(UserArgumentValues argvals)
		{
			var devices = _configuredDevicesReporter.ConfiguredDevices;

			// An empty collection prints a message instead of calling the printer.
			if (devices.Count == 0)
			{
				Console.WriteLine("No DDR devices configured.");
				return;
			}

			// Verbose output is chosen only when the verbose switch is present.
			DanteDeviceDriversPrinter.Print(devices, argvals.ArgumentIsPresent(VerboseLabel));
		}
	}
}
