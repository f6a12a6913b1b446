/*
 * Gathers several audio-server parts: a fader mute function linked to a GPI, client start-up
 * settings, MEF-exported parts that register MADI port routes and list routing group names, a gate
 * that blocks dual-domain routes when Dante bandwidth headroom runs out, and string helpers for
 * route messages. The route inhibitor works in three stages. HandlePrepare clears its results,
 * IsRouteInhibited records one result for each counted route, and HandleCleanup turns those
 * results into a single status message. The MADI controller numbers a port's routable inputs and
 * outputs from 1 and registers them with a names server built for that port.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.GPIOLogic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	public sealed class SoloGpiMuteLinkFunction
		: LocalGpioLinkGenericFuncion
	{
		/// <summary>
		/// The linked state starts as false.
		/// </summary>
		private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

		/// <summary>
		/// index picks the console channel for both the base function ID and the switch function;
		/// gpiNumber goes into the label, so gpiNumber 3 gives "Link to GPI 3".
		/// </summary>
		public SoloGpiMuteLinkFunction(int index, bool isAvailable, ushort gpiNumber)
			: base(DefaultValue, new NetworkFunctionId("FaderMute", AssignerRegularity.Console, index, 0,
			                                            AssignerFunctionLocation.OnClient), gpiNumber)
		{
			var linkFunction = new SwitchGenericAssignerFunction("SoloGpiMuteLink", AssignerRegularity.Console, index, 0,
			                                          new[] { "GLNK", "Link to GPI " + gpiNumber }, this);
			SetFunctions(linkFunction,
			             new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ConsoleModeGemMaskItem),
			             new NoGenericGrouping(this));
			// An unavailable link is still created and wired up, but its switch function is marked
			// invalid instead of being left out.
			if (!isAvailable)
			{
				linkFunction.SetValidity(false);
			}
		}
	}

	internal class AudioServerClientInit
		: ClientInit
	{
		public AudioServerClientInit(ComponentType componentType)
			: base(componentType, ClientLocation.ClientHardware)
		{
		}

		/// <summary>
		/// A new list is built on every read, so a caller that changes it does not affect later
		/// reads.
		/// </summary>
		public override System.Collections.Generic.List<string> LoadOrderList
		{
			get
			{
				return new[]
				{
					"LegacyBeforeLoad", "InteropDisables", "Misc", "PathProcessing", "Matrices", "MuteGroup",
					"Fader", "Meter", "Project Snapshot", "Changes Snapshot", "Cue#", "Cue List", "IO Configuration",
					"Routes", "Solo", "PanningSetup", "LegacyLoadOnly"
				}.ToList();
			}
		}

		public override void DoLateInitTasks(Client client)
		{
			Singleton<Project>.Instance.CreateAudioServerAssignerFunctions();
			client.CommandModeChanged += MyCommandModeChanged;
			Singleton<Project>.Instance.Server.BackgroundCtrl.StartBackgroundChecker();
		}

		private static void MyCommandModeChanged(object sender, CommandModeChangedEventArgs e)
		{
			// Entering Rec from any mode disables the input timeout. It is re-enabled only on a
			// direct Rec-to-Online change, so leaving Rec for any other mode keeps it disabled.
			if (e.NewMode == CommandMode.Rec)
			{
				Assigner.TheAssigner.DisableInputtimout();
			}
			else if (e.OldMode == CommandMode.Rec && e.NewMode == CommandMode.Online)
			{
				Assigner.TheAssigner.EnableInputTimoutAfterDelay();
			}
		}
	}

	internal static class MadiPortRouteRegistration
	{
		/// <summary>
		/// Route points are numbered from 1 in enumeration order; for example, the third routable
		/// input is point 3 both in the named list and in its source registration.
		/// </summary>
		private static void RegisterMadiPortRoutes(RoutedDomainNamesServer.Factory factory, MainDspCorePrimaryMadiPortDriver port)
		{
			var context = new MadiPortRouterContext(port);
			var connector = port.MadiPortNetDomains.MadiConnector;
			var inputs = connector.AllRoutableInputs;
			var outputs = connector.AllRoutableOutputs;
			var server = factory.Build(context,
			                           inputs.Select((input, index) => NamedRoutePoint.BuildFromRoutable(input, index + 1)),
			                           outputs.Select((output, index) => NamedRoutePoint.BuildFromRoutable(output, index + 1)),
			                           null);
			var number = 1;
			foreach (var input in inputs)
			{
				server.RegisterRoutingSource(input, number++);
			}
			// The count restarts so that outputs are numbered from 1 independently of inputs.
			number = 1;
			foreach (var output in outputs)
			{
				server.RegisterRoutingDest(output, number++);
			}
		}

		/// <summary>
		/// MEF creates one shared controller per container; ProcessPort is its only way into the
		/// registration code.
		/// </summary>
		[Export(typeof(IControlsMadiPorts))]
		[PartCreationPolicy(CreationPolicy.Shared)]
		private sealed class MadiPortController
			: IControlsMadiPorts
		{
			private readonly RoutedDomainNamesServer.Factory factory;

			[ImportingConstructor]
			private MadiPortController([Import] RoutedDomainNamesServer.Factory factory)
			{
				this.factory = factory;
			}

			void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
			{
				RegisterMadiPortRoutes(factory, port);
			}
		}

		private class MadiPortRouterContext
			: RoutedDomainNamesServer.IContext
		{
			private readonly AssignerRegularity regularity;
			private readonly int hostNumber;
			private readonly int portNumber;

			/// <summary>
			/// Zero-based indexes become 1-based numbers; for example, host index 0 and port index
			/// 2 give host 1, port 3.
			/// </summary>
			public MadiPortRouterContext(MadiPortDriver port)
			{
				regularity = port.Host.Regularity;
				hostNumber = port.Host.Index + 1;
				portNumber = port.IndexOnHost + 1;
			}

			IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
			{
				get
				{
					// This context has no slave servers, so the sequence is always empty.
					yield break;
				}
			}

			FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number)
			{
				// The function name joins the point name and number with a space, so "In" and 5
				// give "In 5", scoped by the port's regularity, host and port numbers.
				return new FunctionId(name + ' ' + number, regularity,
				                      hostNumber, portNumber);
			}
		}
	}

	[Export(typeof(ISpecifiesGroupNames))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class RoutingGroupNames : ISpecifiesGroupNames
	{
		private readonly string[] groupNames;

		/// <summary>
		/// The names are read once at construction, so a later change to the local host's grouping
		/// ID is not picked up.
		/// </summary>
		private RoutingGroupNames()
		{
			groupNames = new[]
			{
				Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.HostGroupingId.GroupName,
				DeviceManager.DefaultGroupingId.GroupName,
				"Configured Network IO"
			};
		}

		System.Collections.Generic.IEnumerable<string> ISpecifiesGroupNames.GroupNames
		{
			get
			{
				return groupNames;
			}
		}
	}

	[Export(typeof(IInhibitsRouting))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DualDomainRouteInhibitor : IInhibitsRouting
	{
		private readonly AggregatedDualDomainRoutesReporter routesReporter;
		private readonly IReportsDualDomainResourcesUsage usageReporter;
		private readonly HostID localHostId;
		/// <summary>
		/// One entry for each route that reaches the already-routed or headroom check since the
		/// last HandlePrepare. Routes from other clients, routes that are not dual-domain and
		/// routes with an undefined flow add nothing and are not counted in the summary.
		/// </summary>
		private readonly System.Collections.Generic.List<bool> inhibitedResults = new System.Collections.Generic.List<bool>();
		/// <summary>
		/// Direction of the most recent inhibited route; HandlePrepare does not reset it.
		/// </summary>
		private SignalFlows lastSignalFlow;

		[ImportingConstructor]
		private DualDomainRouteInhibitor(AggregatedDualDomainRoutesReporter routesReporter, AggregatedProjectedResourcesUsageReporter usageReporter)
		{
			this.routesReporter = routesReporter;
			this.usageReporter = usageReporter;
			localHostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
		}
		#region IInhibitsRouting Members

		public void HandlePrepare()
		{
			inhibitedResults.Clear();
		}

		//routes of other clients are not gated
		//a dual-domain route is made as long as there is enough headroom to accommodate it
		public bool IsRouteInhibited(Route route)
		{
			if (!route.ClientID.Equals(localHostId))
			{
				return false;
			}
			if (!route.IsDualDomain(localHostId))
			{
				return false;
			}

			var usage = usageReporter.Usage;
			var signalFlow = route.GetSignalFlowWithRespectToHost(localHostId);
			if (signalFlow == SignalFlows.NotDefined)
			{
				return false;
			}
			// A route whose source is already routed is allowed without a headroom check and
			// counts as made.
			if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
			{
				inhibitedResults.Add(false);
				return false;
			}
			var bandwidth = usage.BandwidthUsageByDanteDirection[signalFlow];
			// Only zero headroom blocks the route; any other value lets it through.
			var inhibit = bandwidth.Headroom == 0;
			// Kept so the cleanup message can name a direction; when one pass mixes directions,
			// only the flow of the last inhibited route is reported.
			if (inhibit)
			{
				lastSignalFlow = signalFlow;
			}
			inhibitedResults.Add(inhibit);
			return inhibit;
		}

		public void HandleInhibitedRoute(Route route, IRoutingContext routingContext)
		{
			// Both addresses include the host name and are shortened with every formatting option.
			var source = route.Source.Address.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.IncludeHostName)
			                           .ApplyFormatting(GetAddressFormatting());
			var destination = route.Destination.Address.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.IncludeHostName)
			                           .ApplyFormatting(GetAddressFormatting());
			StatusBar.SendMessage(new WarningMsgEventArgs(
				string.Format("Route not made: {0} to {1}.", source, destination), MsgAssignerArgs.StatusMessageDuration.Medium));
		}

		public void HandleCleanup()
		{
			// No counted dual-domain route in this pass means no message at all.
			if (!inhibitedResults.Any())
			{
				return;
			}
			// Results [false, false] give the success status, [true, true] give the "No routes"
			// warning, and a mix such as [true, false] gives the "Some routes" warning; both
			// warnings use the None duration.
			if (inhibitedResults.All(inhibited => !inhibited))
			{
				StatusBar.SendMessage(new StatusMsgEventArgs(
					"All Dante dual-domain routes have been made.",
					MsgAssignerArgs.StatusMessageDuration.Medium));
				return;
			}
			if (inhibitedResults.All(inhibited => inhibited))
			{
				StatusBar.SendMessage(new WarningMsgEventArgs(
					string.Format("No routes have been made: Insufficient Dante dual-domain {0}.", lastSignalFlow.ToDirectionName()),
					MsgAssignerArgs.StatusMessageDuration.None));
				return;
			}
			StatusBar.SendMessage(new WarningMsgEventArgs(
				string.Format("Some routes have not been made: Insufficient Dante dual-domain {0}.", lastSignalFlow.ToDirectionName()),
				MsgAssignerArgs.StatusMessageDuration.None));
		}

		#endregion

		/// <summary>
		/// Combines the three flags so ApplyFormatting runs each of its steps.
		/// </summary>
		private static XmlFileHelperGroupAttribute GetAddressFormatting()
		{
			return
				XmlFileHelperGroupAttribute.generatorList | XmlFileHelperGroupAttribute.propStoreLength
				| XmlFileHelperGroupAttribute.rootUri;
		}
	}

	public static class SignalFlowsExtensions
	{
		public static string ToDirectionName(this SignalFlows signalFlow)
		{
			// Only two flows have names; any other value throws.
			switch (signalFlow)
			{
				case SignalFlows.TransmitIntoNetwork:
					return "outputs";
				case SignalFlows.AudioToRoute:
					return "inputs";
				default:
					throw new ArgumentOutOfRangeException(
						string.Format("Only {0} and {1} currently handled, received {2} instead.", SignalFlows.TransmitIntoNetwork,
						                                                                          SignalFlows.AudioToRoute,
						                                                                          signalFlow));
			}
		}
	}

	public static class AddressFormattingExtensions
	{
		/// <summary>
		/// Steps run in a fixed order: dots become spaces, "(Compensated)" becomes "(Comp)", then a
		/// trailing " M" is dropped. For example, "Host.Ch 1 M" becomes "Host Ch 1 M" and then
		/// "Host Ch 1".
		/// </summary>
		public static string ApplyFormatting(this string text, XmlFileHelperGroupAttribute options)
		{
			if (options.Includes(XmlFileHelperGroupAttribute.generatorList))
			{
				text = text.Replace('.', ' ');
			}
			if (options.Includes(XmlFileHelperGroupAttribute.propStoreLength))
			{
				text = text.Replace("(Compensated)", "(Comp)");
			}
			if (options.Includes(XmlFileHelperGroupAttribute.rootUri))
			{
				// Only an ending of space followed by M matches, so "Mix M" is trimmed to "Mix"
				// but a text ending in "MM" is left alone.
				if (text.EndsWith(" M"))
				{
					text = text.Remove(text.Length - 2);
				}
			}
			return text;
		}

		public static bool Includes(this XmlFileHelperGroupAttribute options, XmlFileHelperGroupAttribute option)
		{
			// True only when every bit of option is set in options; an option with no bits set
			// always matches.
			return (options & option) == option;
		}
	}
}
