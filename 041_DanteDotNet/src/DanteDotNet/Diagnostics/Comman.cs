/*
 * Provides console diagnostic commands in two groups: domain handler commands and ConMon commands.
 * Each class exposes a Cmd property that builds a command descriptor from a name, help text, a
 * handler method and any arguments. Domain handlers read the argument values and build a request
 * for DanteAPI.DomainHandler with a callback attached; the callback, not Execute, prints whether
 * the request succeeded. ConMon handlers work with DanteAPI.ConMonClient or a manager client
 * directly. An exported class collects the ConMon commands into one "Conmon" level and adds that
 * level to a parent level when AddToLevel is called.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Domains;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;
using SolteRen;
using SolteRen.ConMon;
using SolteRen.Domains;
using Client = PRIRORA.DanteDotNet.ConMon.Client;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	#region DomainServerCommands
	internal sealed class PageAttributeEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd => new Cmd(
			"STOpDiscovery",
			"Stop automatic discovery of DDM",
			Execute);

		private void Execute()
		{
			DomainHandler domains = DanteAPI.DomainHandler;
			DomainHandlerRequest request = new DomainHandlerRequest();
			// The callback is attached before the request is submitted, so it is already in place
			// whenever the handler completes the request.
			request.Callback = OnRequestCompleted;
			domains.RequestStopDiscovery(request);
		}

		private void OnRequestCompleted(DomainHandlerRequest request)
		{
			// The request is written with its own string form, followed by the outcome taken from
			// WasSuccessful.
			Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
		}
	}

	internal sealed class EditorSerializerEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd => new Cmd(
			"SetCurrentDomain",
			"Sets the current domain",
			Execute,
			new MandatoryArgument("Name", "Name of the domain to make current")
		);

		private void Execute(UserArgumentValues args)
		{
			string domainName;
			// If the Name value cannot be read, the command returns without printing anything.
			if (!args.GetValueForArgument("Name", out domainName)) return;

			// Names recognised as the ad hoc domain are sent as the fixed DanteDomainUuid.AdHoc
			// identifier; every other name is sent as a plain string for the handler to resolve.
			if (domainName.IsAdHocDomainName())
			{
				DomainHandler domains = DanteAPI.DomainHandler;
				SetCurrentDomainRequest request = new SetCurrentDomainRequest(DanteDomainUuid.AdHoc);
				request.Callback = OnRequestCompleted;
				domains.RequestSetCurrentDomain(request);
			}
			else
			{
				DomainHandler domains = DanteAPI.DomainHandler;
				SetCurrentDomainRequest request = new SetCurrentDomainRequest(domainName);
				request.Callback = OnRequestCompleted;
				domains.RequestSetCurrentDomain(request);
			}
		}

		private void OnRequestCompleted(SetCurrentDomainRequest request)
		{
			Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
		}
	}

	internal sealed class BookmarkConverterEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd => new Cmd(
			"SetManualDdm",
			"Manually configures a Domain Manager connection, bypassing discovery.",
			Execute,
			new MandatoryArgument("HostnameOrIpAddress", "Hostname or IP address to connect to"),
			new MandatoryArgument("Port", "Port to connect to")
		);

		private void Execute(UserArgumentValues args)
		{
			string host;
			if (!args.GetValueForArgument("HostnameOrIpAddress", out host)) return;
			uint port32;
			// The port is read as a 32-bit value first, so an out-of-range number can be reported
			// before it is narrowed to ushort.
			if (!args.GetUInt32ValueForArgument("Port", out port32)) return;
			// A value above 65535 is not a valid port and is rejected.
			if (port32 > ushort.MaxValue)
			{
				Console.WriteLine("Port {0} is out of range (0-{1})", port32, ushort.MaxValue);
				return;
			}
			// The cast cannot truncate because of the check above. For example, 4455 stays 4455,
			// while 70000 would otherwise have wrapped to 4464.
			ushort port = (ushort) port32;

			DomainHandler domains = DanteAPI.DomainHandler;
			SetManualDdmRequest request = new SetManualDdmRequest(host, port);
			request.Callback = OnRequestCompleted;
			domains.RequestSetManualDdm(request);
		}

		private void OnRequestCompleted(SetManualDdmRequest request)
		{
			Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
		}
	}

	internal sealed class CommandAttributeEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd => new Cmd(
			"State",
			"Show state of domain handler",
			Execute);

		private void Execute()
		{
			// This reads the handler's State directly, so it needs no request or callback.
			Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
		}
	}

	internal sealed class ConditionContextEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd => new Cmd(
			"STArtDiscovery",
			"Start automatic discovery of DDM",
			Execute);

		private void Execute()
		{
			DomainHandler domains = DanteAPI.DomainHandler;
			DomainHandlerRequest request = new DomainHandlerRequest();
			request.Callback = OnRequestCompleted;
			// This uses the same request-and-callback pattern as STOpDiscovery, but calls
			// RequestStartDiscovery instead.
			domains.RequestStartDiscovery(request);
		}

		private void OnRequestCompleted(DomainHandlerRequest request)
		{
			Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
		}
	}

	internal sealed class IconSettingsEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd => new Cmd(
			"QueryWritePermission",
			"Query whether the current user has write permission for a capability on a device",
			Execute,
			new OptionalArgument("Capability", "The Dante capability"),
			new OptionalArgument("DeviceName", "The name of the device to query")
		);

		private void Execute(UserArgumentValues args)
		{
			string capabilityString;
			DanteCapability capability;
			// The || short-circuits, so TryParse runs only when a Capability value was read. A
			// missing value and an unparsable one both lead to the list of valid names. This
			// TryParse overload is case-sensitive and also accepts numeric strings.
			if (!args.GetValueForArgument("Capability", out capabilityString) ||
			    !Enum.TryParse(capabilityString, out capability))
			{
				PrintCapabilities();
				return;
			}

			string deviceName;
			// The result of this read is ignored. When DeviceName is absent, the request carries
			// whatever the out value holds, and OnQueryCompleted prints a null or empty name as a
			// generic "on a device".
			args.GetValueForArgument("DeviceName", out deviceName);
			QueryWritePermissionRequest request = new QueryWritePermissionRequest(capability, deviceName);
			request.Callback = OnQueryCompleted;
			DanteAPI.DomainHandler.QueryWritePermissions(request);
		}

		private void PrintCapabilities()
		{
			Console.WriteLine("Dante capabilities are:");
			foreach (string capability in Enum.GetNames(typeof (DanteCapability)))
			{
				Console.WriteLine(capability);
			}
		}

		private void OnQueryCompleted(QueryWritePermissionRequest request)
		{
			if (request.WasSuccessful)
			{
				// HasWritePermission is read only after WasSuccessful is true. On failure,
				// ResultString is printed instead.
				string accessString = request.HasWritePermission ? "read/write" : "read only";
				string deviceString = string.IsNullOrEmpty(request.DeviceName)
					? "on a device"
					: string.Format("on device {0}", request.DeviceName);
				Console.WriteLine("User has {0} permission for capability {1} {2}",
					accessString, request.Capability, deviceString);
			}
			else
			{
				Console.WriteLine("Failed to query write permissions with {0}", request.ResultString);
			}
		}
	}
	#endregion


	#region ConmonCommandsLevel

	internal sealed class SolutionStreamEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
	{
		public override CmdBase Cmd => new Cmd(
			"STate",
			"Show client state.",
			Execute
		);

		/// <summary>
		/// A static table shared by every instance. Each column pairs a header with a selector that
		/// is applied to each client passed to Tabulate. The channel and subscription collections
		/// are flattened into strings with AsString(false, false).
		/// </summary>
		private static readonly Tabulator<Client> ClientTable = new Tabulator<Client>(
			new ColumnDefinition<Client>(
				"name",
				client => client.Name
			),
			new ColumnDefinition<Client>(
				"state",
				client => client.State
			),
			new ColumnDefinition<Client>(
				"rx ctrl?",
				client => client.ChannelRegistrar.ReceivingControlMessages.ToCheckMarkString()
			),
			new ColumnDefinition<Client>(
				"rx mon",
				client => client
					.ChannelRegistrar
					.InboundMonitoringChannels
					.AsString(false, false)
			),
			new ColumnDefinition<Client>(
				"tx mon",
				client => client
					.ChannelRegistrar
					.OutboundMonitoringChannels
					.AsString(false, false)
			),
			new ColumnDefinition<Client>(
				"num subs",
				client => client.NumSubscriptions
			),
			new ColumnDefinition<Client>(
				"max subs",
				client => client.MaxSubscriptions
			),
			new ColumnDefinition<Client>(
				"global subs",
				client => client
					.GlobalChannelSubscriber
					.AllSubscriptions
					.AsString(false, false)
			)
		);

		private void Execute()
		{
			// The table is given a one-element array, so it prints exactly one row, for the single
			// ConMon client.
			Console.WriteLine(
				ClientTable
					.Tabulate(
						new[]
						{
							DanteAPI.ConMonClient
						},
						false
					)
			);
		}
	}

	/// <summary>
	/// The Export attribute publishes the class as an ICommand, so a MEF composition container can
	/// find it without a direct reference.
	/// </summary>
	[Export(typeof (PRIRORA.DanteDotNet.Diagnostics.ICommand))]
	internal class DirectoryContextEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.ICommand
	{
		/// <summary>
		/// Built once in the constructor, so every AddToLevel call adds this same level instance
		/// and its commands.
		/// </summary>
		private readonly CmdLevel level;

		private DirectoryContextEditorSerializer()
		{
			// The order of the AddCmd calls below sets the order in which the commands are
			// registered in the level.
			level = new CmdLevel("Conmon", "ConMon commands");
			level.AddCmd(new SolutionStreamEditorSerializer().Cmd);
			level.AddCmd(new XmlFileFactoryEditorSerializer().Cmd);
			level.AddCmd(new NodeOptionsEditorSerializer().Cmd);
			level.AddCmd(new MenuContextEditorSerializer().Cmd);
			level.AddCmd(new BuilderAttributeEditorSerializer().Cmd);
			level.AddCmd(new CommandTableEditorSerializer().Cmd);
			level.AddCmd(new DatabaseTableEditorSerializer().Cmd);
			level.AddCmd(new PartitionResolverEditorSerializer().Cmd);
			level.AddCmd(new PartitionConverterEditorSerializer().Cmd);
			level.AddCmd(new NetworkSerializerEditorSerializer().Cmd);
		}

		/// <summary>
		/// This is an explicit interface implementation, so it can be called only through an
		/// ICommand reference.
		/// </summary>
		void PRIRORA.DanteDotNet.Diagnostics.ICommand.AddToLevel(CmdLevel parentLevel)
		{
			parentLevel.AddCmd(level);
		}
	}

	internal sealed class XmlFileFactoryEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
	{
		public override CmdBase Cmd => new Cmd(
			"DiagSummaryThread",
			"Start and Stop Diagnostic Summary Thread.",
			Execute,
			new OptionalArgument("shouldRun", "(True|False) Whether to run the thread."));

		private void Execute(UserArgumentValues args)
		{
			// An absent shouldRun argument behaves like True and starts the thread.
			if (!args.ArgumentIsPresent("shouldRun"))
			{
				DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
				return;
			}

			bool shouldRun;
			args.GetBoolValueForArgument("shouldRun", out shouldRun);

			if (shouldRun)
			{
				DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
			}
			else
			{
				DanteAPI.ConMonClient.StopDiagnosticSummaryThread();
			}
		}
	}

	internal class NodeOptionsEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
	{
		private const string CommandName = "MANager";

		private static readonly OptionalArgument SetActiveInterfacesArgument = new OptionalArgument(
			"SetActiveInterfaces",
			"Set the active network interface(s); " +
			"comma-separate in quotes, i.e. \"primary, secondary\"."
		);

		private static readonly SwitchArgument VerboseArgument = new SwitchArgument(
			'v',
			"Verbose",
			"Display verbose output."
		);

		public override CmdBase Cmd => new Cmd(
			CommandName,
			"Interact with the ConMon Manager; " +
			"provide no args for status.",
			Execute,
			SetActiveInterfacesArgument,
			VerboseArgument
		);

		private void Execute(UserArgumentValues args)
		{
			// Command.Trace is static and shared, so the level is saved here and restored in
			// finally. This way -v raises verbosity only for this one run, even when an exception
			// is thrown.
			SourceLevels previousSourceLevel = PRIRORA.DanteDotNet.Diagnostics.ConMon.Command.Trace.Switch.Level;
			if (args.ArgumentIsPresent(VerboseArgument.Name)) PRIRORA.DanteDotNet.Diagnostics.ConMon.Command.Trace.Switch.Level = SourceLevels.Verbose;
			try
			{
				string interfacesString;

				// With no SetActiveInterfaces value the command prints the status and returns here,
				// inside the try, so the trace level is still restored.
				if (!args.GetValueForArgument(SetActiveInterfacesArgument.Name, out interfacesString))
				{
					// A short-lived manager client is created only for the status printout and is
					// disposed right after it.
					using (ConMonManagerClient statusClient = DanteAPI.CreateConMonManagerClientInstance())
					{
						ManagerPrinter.PrintManager(statusClient);
					}
					return;
				}

				using (ConMonManagerClient managerClient = DanteAPI.CreateConMonManagerClientInstance())
				{
					// Entries are trimmed, and empty ones are dropped. For example, "primary, ,
					// secondary" becomes ["primary", "secondary"]. A string of only commas gives
					// an empty array, which is still passed to SetActiveInterfaces.
					string[] interfaceNames = interfacesString
						.Split(',')
						.Select(s => s.Trim())
						.Where(s => s.Length > 0)
						.ToArray();

					Console.WriteLine(
						"Setting interfaces to {0}...",
						interfaceNames.AsString(false)
					);

					managerClient.SetActiveInterfaces(interfaceNames);
					// The status is printed through the same client right after the change, so the
					// output reflects the interfaces that were just set.
					ManagerPrinter.PrintManager(managerClient);
				}
			}
			finally
			{
				PRIRORA.DanteDotNet.Diagnostics.ConMon.Command.Trace.Switch.Level = previousSourceLevel;
			}
		}
	}

	internal class MenuContextEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
	{
		public override CmdBase Cmd => new Cmd(
			wrapperPosition,
			"Print valid channel directions",
			CheckWindow);

		/// <summary>
		/// A public constant, so code outside this class can refer to the command name.
		/// </summary>
		public const string wrapperPosition = "PDIRections";

		public static void CheckWindow()
		{
			// The names come from the ChannelDirection enum, so the list follows that enum's
			// declared members.
			Console.WriteLine("ConMon channel directions: " + Enum.GetNames(typeof (ChannelDirection)).AsString(false));
		}
	}

	internal class BuilderAttributeEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
	{
		public override CmdBase Cmd => new Cmd(
			logMap,
			"Print valid channel types",
			AttachSolution);

		public const string logMap = "PCHannels";

		public static void AttachSolution()
		{
			// The names come from the ChannelType enum, so the list follows that enum's declared
			// members.
			Console.WriteLine("ConMon channel types: " + Enum.GetNames(typeof (ChannelType)).AsString(false));
		}
	}

	internal sealed class CommandTableEditorSerializer : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
	{
		public override CmdBase Cmd => new Cmd(
			"PROFiler",
			"Prints tardy ConMon client activity.",
			Execute);

		private void Execute(UserArgumentValues args)
		{
			// This hands the profiler's TardyWork to DialogInfo.ReplaceBuilder, which decides what
			// is printed. The argument values passed in are not read.
			DialogInfo.ReplaceBuilder(DanteAPI.ConMonClient.Profiler.TardyWork);
		}
	}

	#endregion
}
