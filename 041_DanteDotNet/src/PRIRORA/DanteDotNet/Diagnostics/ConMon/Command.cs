namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	using System;
	using System.Diagnostics;
	using System.Linq;

	using PRIRORA.CmdInterp;
	using PRIRORA.Severity;

	using SolteRen.ConMon;
	using PRIRORA.DanteDotNet.Browsing;
	using PRIRORA.DanteDotNet.ConMon;
	using PRIRORA.DanteDotNet.Diagnostics;

	/// <summary>
	/// Base class for the Dante .Net library specific diagnostics commands, which are for manually configuring and inspecting the ConMon clients.
	/// </summary>
	public abstract class Command
	{
		/// <summary>
		/// The argument names below are shared so every command parses channel, direction and data
		/// under the same keys.
		/// </summary>
		private const string ChannelArgName = "channel";
		private const string ChannelArgDescription = "ConMon channel type (see PCHannels)";
		private const string DirectionArgName = "direction";
		private const string DirectionArgDescription = "ConMon channel direction (see PDIRections)";
		private const string DataArgName = "data";
		private const string DataArgDescription = "Data to be sent";

		/// <summary>
		/// Source for all trace output.
		/// </summary>
		public static readonly TraceSource Trace = new SeverityTraceSource("DanteDotNet.Diagnostics.ConMon");

		/// <summary>
		/// The PRIRORA vendor ID. This is the encoding of the PRIRORA ASCII value "PRIRORA" as a uint24.
		/// </summary>
		public static readonly VendorId JalveVikId = new VendorId(new byte[] { 0x53, 0x53, 0x4c } );

		#region //Standard command options

		protected static readonly MandatoryArgument MandatoryChannelTypeArg = new(ChannelArgName,
		ChannelArgDescription);

		protected static readonly OptionalArgument OptionalChannelTypeArg = new(ChannelArgName,
		ChannelArgDescription);

		protected static readonly MandatoryArgument MandatoryChannelDirectionArg = new(DirectionArgName,
		DirectionArgDescription);

		protected static readonly OptionalArgument OptionalDataArgument = new(DataArgName,
		DataArgDescription);

		#endregion

		/// <summary>
		/// Reports acceptance at Information level and rejection at Error level, through the shared
		/// trace source only, not the console.
		/// </summary>
		public static void StandardPrintResult(string preamble, bool result)
		{
			if(result)
			{
				Trace.TraceEvent(TraceEventType.Information, 0, preamble + " accepted");
			}
			else
			{
				Trace.TraceEvent(TraceEventType.Error, 0, preamble + " rejected");
			}
		}

		/// <summary>
		/// Parsing failures throw, so they are caught and turned into a false return with a usage
		/// message.
		/// </summary>
		public static bool ExtractChannelType(UserArgumentValues args, out ChannelType channelType)
		{
			try
			{
				return args.GetEnumValueForArgument<ChannelType>(ChannelArgName, out channelType);
			}
			catch
			{
				Console.WriteLine("Invalid channel type.");
				PrintChannelsCommand.PrintChannelTypes();
				// The out value must be assigned even on failure. Callers must check the return
				// value and not use it.
				channelType = (ChannelType) 0xffff;
				return false;
			}
		}

		/// <summary>
		/// Same pattern as ExtractChannelType, but for the direction argument.
		/// </summary>
		public static bool ExtractChannelDirection(UserArgumentValues args, out ChannelDirection channelDirection)
		{
			try
			{
				return args.GetEnumValueForArgument<ChannelDirection>(DirectionArgName, out channelDirection);
			}
			catch
			{
				Console.WriteLine("Invalid channel direction.");
				ChannelDirectionsCommand.PrintChannelDirections();
				// The out value is assigned only to satisfy the compiler, and has no meaning when
				// the method returns false.
				channelDirection = (ChannelDirection) 1;
				return false;
			}
		}

		/// <summary>
		/// Returns the resolved device's own name, or null when the argument is missing or no
		/// device matches.
		/// </summary>
		public static string ExtractMandatoryDeviceName(UserArgumentValues args)
		{
			if (!args.GetValueForArgument("device name", out string deviceName))
			{
				Trace.TraceEvent(TraceEventType.Warning, 0, "Usage error");
				return null;
			}
			var device = deviceName.GetDevice();
			if(device == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Unknown device.");
				return null;
			}

			return device.Name;
		}
		/// <summary>
		/// A missing data argument gives an empty array, never null.
		/// </summary>
		public static byte[] ExtractOptionalData(UserArgumentValues args)
		{
			if(!args.GetValueForArgument(DataArgName, out string dataStr))
			{
				return new byte[] { };
			}
			// Each character becomes one byte from the low 8 bits of its UTF-16 code. For example,
			// "AB" becomes 0x41 0x42, and characters above 0xFF lose their high bits.
			return dataStr.Select(c => (byte) c).ToArray();
		}

		/// <summary>
		/// The ConMon client the commands work on; null until a client is available.
		/// </summary>
		protected static PRIRORA.DanteDotNet.ConMon.Client Client => DiagnosticClientProvider.Instance.Client;

		/// <summary>
		/// Calls <see cref="HandleClientReady"/> once a client is available: at once when there is one
		/// already, else when the provider announces it.
		/// </summary>
		protected Command()
		{
			if (Client != null)
			{
				HandleClientReady();
			}
			else
			{
				DiagnosticClientProvider.Instance.ClientAvailable += (sender, e) => HandleClientReady();
			}
		}

		/// <summary>
		/// Called once when the client becomes available; <see cref="Client"/> is set from then on.
		/// </summary>
		protected virtual void HandleClientReady()
		{
		}

		/// <summary>
		/// The command to add to the execution environment.
		/// </summary>
		public abstract CmdBase Cmd { get; }
	}
}
