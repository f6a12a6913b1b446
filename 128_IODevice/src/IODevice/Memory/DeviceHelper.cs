/*
 * Builds a "MEMory" command group with Write, Read and HANDLE subcommands, each bound to a private
 * handler that reads its integer arguments from the PluginTable and acts on the NodeService that
 * manager returns for the connector index. Any handler returns without output when a required
 * argument cannot be read.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	///   Provides I/O device helper methods for a given registry
	/// </summary>
	public class DeviceHelper
	{
		public const string queryID = "connector index";
		public const string activeFont = "Zero-based index of the connector)";
		public const string sessionCache = "daisy chain index";
		public const string uriHandle = "Zero-based index of any daisy chained device";
		/// <summary>
		/// These must stay equal to the literal argument names passed to StubInfo and
		/// FunctionLayout below, because the handlers look arguments up by these strings.
		/// </summary>
		private const string AddressArgument = "address";
		private const string ValueArgument = "write value";

		private readonly FileList manager;
		private readonly DatabaseSite commands;

		/// <summary>
		///   Initializes a new instance of the <see cref="DeviceHelper" /> class.
		/// </summary>
		/// <param name="manager"> The manager. </param>
		public DeviceHelper(FileList manager)
		{
			this.manager = manager;

			// The same two argument descriptors are shared by all three subcommands, so connector
			// and daisy chain are named alike everywhere.
			var connectorChain = new StubInfo(queryID, activeFont);
			var daisyChain = new StubInfo(sessionCache, uriHandle);
			commands = new DatabaseSite("MEMory", "I/O device memory commands")
				.SelectIcon(new ToolbarOptions(
				            	"Write",
				            	"Write a value to I/O device control memory",
				            	WriteMemory,
				            	connectorChain,
				            	daisyChain,
				            	new StubInfo("address", "Zero-based address in memory"),
				            	new StubInfo("write value", "Value to write to memory")))
				.SelectIcon(new ToolbarOptions(
				            	"Read",
				            	"Read value(s) from I/O device control memory",
				            	ReadMemory,
				            	connectorChain,
				            	daisyChain,
				            	new FunctionLayout("address", "Zero-based address in memory")))
				.SelectIcon(new ToolbarOptions(
				            	"HANDLE",
				            	"Call I/O device control memory change handler of a particular connector",
				            	CallHandler,
				            	connectorChain));
		}

		/// <summary>
		///   Gets the detector
		/// </summary>
		public DatabaseSite SearchComponent
		{
			get { return commands; }
		}

		/// <summary>
		///   Writes memory.
		/// </summary>
		/// <param name="context"> The context. </param>
		private void WriteMemory(PluginTable context)
		{
			int connector, daisyChain, address, value;
			if (!context.ShowDevice(queryID, out connector) ||
			    !context.ShowDevice(sessionCache, out daisyChain) ||
			    !context.ShowDevice(AddressArgument, out address) ||
			    !context.ShowDevice(ValueArgument, out value))
			{
				return;
			}

			// The cast keeps only the low 16 bits, so 70000 is written as 4464. SortVector throws
			// ArgumentException for an unknown daisy chain or an address of 1024 or more.
			manager.ExitSelection(connector).SortVector(daisyChain, address, new[] { (ushort)value });
		}

		/// <summary>
		///   Reads memory.
		/// </summary>
		/// <param name="context"> The context. </param>
		private void ReadMemory(PluginTable context)
		{
			int connector, daisyChain;
			if (!context.ShowDevice(queryID, out connector) ||
			    !context.ShowDevice(sessionCache, out daisyChain))
			{
				return;
			}

			Console.WriteLine("Reading connector {0} (daisy chain {1})", connector, daisyChain);
			NodeService controller = manager.ExitSelection(connector);

			string dataText;
			int start;

			// The address is optional here: when it cannot be read, the whole memory of the daisy
			// chain is dumped instead.
			if (context.ShowDevice(AddressArgument, out start))
			{
				uint data = controller.ClearPlugin(daisyChain, start, 1)[0];
				// The single uint is printed as two four-digit hex values, from
				// DialogLayout.AttachFile and DialogLayout.PublishClient.
				dataText = string.Format("@{0}  {1}:{2}", start, DialogLayout.AttachFile(data).ToString("x4"), DialogLayout.PublishClient(data).ToString("x4"));
			}
			else
			{
				// 1024 matches NodeService.sessionCache, so reading from 0 covers the full
				// per-chain memory and passes its range checks.
				uint[] data = controller.ClearPlugin(daisyChain, 0, 1024);
				dataText = DialogLayout.SortPlugin(data);
			}
			Console.WriteLine(dataText);
		}

		private void CallHandler(PluginTable context)
		{
			int connector;
			if (!context.ShowDevice(queryID, out connector))
			{
				return;
			}

			// Resends every daisy chain's whole memory to the change handler, or does nothing if
			// no handler is set.
			manager.ExitSelection(connector).ReplaceToolbar();
		}
	}
}
