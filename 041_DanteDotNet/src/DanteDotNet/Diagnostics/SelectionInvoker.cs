/*
 * Implements the "Devices" console command, which lists known routing devices, optionally narrowed
 * by a partial name. The command's handler first builds the filtered device array. It then runs
 * every printer whose switch is present, in a fixed order, passing the shared verbose flag to
 * each. When none of those switches is given, it falls back to the general device summary table.
 * The zero switch is only forwarded to the stale and change printers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class SelectionInvoker : Command
	{
		private static readonly Argument nameArgument = new OptionalArgument("name", "Partial name filter.");
		private static readonly Argument txArgument = new SwitchArgument('t',"TX","Print information about the device's TX channels.");
		private static readonly Argument rxArgument = new SwitchArgument('r',"RX","Print information about the device's RX channels.");
		private static readonly Argument connectionsArgument = new SwitchArgument('c',"connections","Print information about the device's network connections to the local host and its adapters.");
		private static readonly Argument sampleRateArgument = new SwitchArgument('s',"samplerate","Print information about each device's sample rate status.");
		private static readonly Argument manufacturerArgument = new SwitchArgument('m',"manf","Print information about each device's manufacturer versions status.");
		private static readonly Argument vlanArgument = new SwitchArgument('l',"vlan","Print information about each device's switch VLAN configuration.");
		private static readonly Argument verboseArgument = new SwitchArgument('v',"verbose","Print verbose information instead of summaries.");
		private static readonly Argument queryArgument = new SwitchArgument('q',"query","Print Query-Status information for each device.");
		private static readonly Argument staleArgument = new SwitchArgument('a',"stale","Print mark stale information for each device.");
		private static readonly Argument changeArgument = new SwitchArgument('h',"change","Print change flag information for each device.");
		private static readonly Argument zeroArgument = new SwitchArgument('z',"zero","Zero (reset) specified information for each device.");

		// Constructor

		public SelectionInvoker()
		{
		}

		// Other methods

		public override Cmd Cmd {
			get {
				// A new Cmd is built on each access. It binds PrintDevices as the handler and
				// registers every argument so the interpreter can parse them.
				return new Cmd("Devices","Print information about all devices to which connections have been opened.", PrintDevices, nameArgument, txArgument, rxArgument, connectionsArgument, sampleRateArgument, manufacturerArgument, vlanArgument, verboseArgument, queryArgument, staleArgument, changeArgument, zeroArgument);
			}
		}
		
		private void PrintDevices(UserArgumentValues arguments)
		{
			// Builds the array once, so every printer below sees the same snapshot of devices.
			var devices = RebuildQueue(arguments);

			// The early return also skips the count line when the filter matches nothing.
			if (devices.Length == 0) {
				Console.WriteLine("No devices.");
				return;
			}

			Console.WriteLine("Number of devices: " + devices.Length);
			Console.WriteLine();

			// Select command.

			bool printed = false;
			bool verbose = arguments.ArgumentIsPresent(verboseArgument.Name);

			// The switches are not exclusive. Several may be given, and each prints its own table
			// in the order these checks run.
			if (arguments.ArgumentIsPresent(txArgument.Name)) { 
				TxChannelsPrinter.Print(devices,verbose);
				printed = true;
			}
			
			if (arguments.ArgumentIsPresent(rxArgument.Name)) { 
				RxChannelsPrinter.Print(devices,verbose);
				printed = true;
			}

			if (arguments.ArgumentIsPresent(connectionsArgument.Name)) {  
				DeviceConnectionsPrinter.Print(devices,verbose);
				printed = true;
			}

			if (arguments.ArgumentIsPresent(sampleRateArgument.Name)) {  
				ContextDesigner.DeleteStore(devices, verbose);
				printed = true;
			}

			if (arguments.ArgumentIsPresent(manufacturerArgument.Name)) {  
				DeviceAttribute.AttachDialog(devices, verbose);
				printed = true;
			}

			if (arguments.ArgumentIsPresent(vlanArgument.Name)) {  
				DiskScope.PublishAssistant(devices, verbose);
				printed = true;
			}
			
            if (arguments.ArgumentIsPresent(queryArgument.Name)) { 
				VectorCollection.PublishAssistant(devices, verbose);
				printed = true;
			}

			if (arguments.ArgumentIsPresent(staleArgument.Name)) { 
				// Zero has an effect only together with stale or change. Given alone, it falls
				// through to the default summary.
				BitmapScope.GenerateToolbar(devices, verbose, arguments.ArgumentIsPresent(zeroArgument.Name));
				printed = true;
			}
				
            if (arguments.ArgumentIsPresent(changeArgument.Name)) {  
				PackageStack.PublishAssistant(devices,verbose, arguments.ArgumentIsPresent(zeroArgument.Name));
                printed = true;
            }

            // Any printed section suppresses the default table. Verbose on its own still reaches
            // it and makes the summary verbose.
            if (printed) {
                return;
            }

			AddinStack.AttachDialog(devices,verbose);
		}

		/// <summary>
		/// Starts from RoutingDevice.All and keeps a device if either its Name or its ActualName
		/// contains the filter. String.Contains is case-sensitive, so the filter "Amp" matches
		/// "Amp-2" but not "amp-2". Without a name argument, every device is returned.
		/// </summary>
		public static RoutingDevice[] RebuildQueue(UserArgumentValues arguments)
		{
			string filter;
			IEnumerable<RoutingDevice> devices = RoutingDevice.All;

			if (arguments.GetValueForArgument(nameArgument.Name,out filter)) {
				devices = from device in devices
					 where (device.Names.Name.Contains(filter) || device.Names.ActualName.Contains(filter))
					 select device;
			}

			// The LINQ query is lazy. ToArray runs it once, giving a fixed Length and letting
			// several printers enumerate it safely.
			return devices.ToArray();
		}
	
	}

}
