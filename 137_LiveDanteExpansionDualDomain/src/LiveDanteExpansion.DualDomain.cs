/*
 * Wires the Live Dante Expansion dual-domain setup together as MEF parts. Most classes here are
 * thin exports that pass imported services into library base classes.
 * ComponentAttributeDirectoryManager holds the current device configuration, built from the MADI
 * port number, the device name and the tie-line count. When the name or the count changes, it
 * rebuilds the configuration and, only if the result differs, raises a changing notice, swaps the
 * configuration in and raises a changed notice. The changed notice reaches
 * ControlTableDirectoryManager through the ConfigurationChanged event and reaches
 * BitmapTreeDirectoryManager through the provider's single handler slot, which re-applies channels
 * and device settings in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.CmdInterp;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using ICommand = PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics.ICommand;

namespace LiveDanteExpansion.DualDomain
{
	/// <summary>
	/// A text function that starts from an empty value; its hardware update only raises
	/// propStoreMapAndfirstAddress and writes nothing itself.
	/// </summary>
	sealed
	class DeploymentManagerDirectoryManager : TextGenericFunction
	{
		public DeploymentManagerDirectoryManager() : base(new TextValueEventArgs (string.Empty), false)
		{
			
			// Installs the assigner function with the static id and names, console-backed storage
			// and no grouping; static fields are initialized before the first instance constructor
			// runs, so both are ready here.
			SetFunctions
			(
				new TextGenericAssignerFunction(functionId, names, this),
				new ConsoleStorageGenericStorage(this),
				new NoGenericGrouping(this));

			// Input validity is forced to Normal only when running under the Talberen environment.
			if (TalberenUtils.EnvironmentIsTalberen)
				GenericAssignerFunction.SetInputValidity(InputValidity.Normal, true);
		}

		private static readonly string[] names = { "LDEN", "LDE Name", "Live Dante Expansion device name" };
		private static readonly FunctionId functionId =
			new FunctionId("NetworkDeviceName",
			               AssignerRegularity.ReadWriteProtectable | AssignerRegularity.ReadParsableOnly, 1, AssignerHardwareLevel.Module);

		protected override void UpdateHardware()
		{
			OnHardwareUpdated();
		}

		public event EventHandler propStoreMapAndfirstAddress;

		private void OnHardwareUpdated()
		{
			// Copying the delegate to a local first means that a subscriber removed on another
			// thread between the null check and the call cannot leave a null to invoke.
			var handler = propStoreMapAndfirstAddress;
			if (handler != null) handler(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Pushes the provider's stored channel configuration to the MADI driver once at construction
	/// and again on each ConfigurationChanged event; BitmapTreeDirectoryManager also calls
	/// PrintControl directly.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed
	class ControlTableDirectoryManager : ILiveDanteExpansionInitComponent
	{
		private readonly ComponentAttributeDirectoryManager configurationProvider;
		private readonly DanteExpansionMadiDriver madiDriver;
		[ImportingConstructor]
		private ControlTableDirectoryManager
			(
				ComponentAttributeDirectoryManager configurationProvider
				,DanteExpansionMadiDriver madiDriver
			)
		{
			this.configurationProvider = configurationProvider;
			this.madiDriver = madiDriver;

			// The subscription is made before the initial apply and is never removed.
			this.configurationProvider.ConfigurationChanged += OnConfigurationChanged;
			PrintControl();
		}

		private void OnConfigurationChanged(object sender, EventArgs e)
		{
			PrintControl();
		}

		internal
		void PrintControl()
		{
			// ExitComponent asserts that a configuration is stored; the null check also skips the
			// driver call if it returns null.
			var config = configurationProvider.ExitComponent;
			if (config != null)
				madiDriver.ApplyDualDomainChannelsConfiguration(config);
		}

	}

	/// <summary>
	/// Exports the library auto-disconnector as an init component, fed only by the configured
	/// device detector, and adds no behaviour of its own.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ILiveDanteExpansionInitComponent))]
	internal sealed
		class AddinQueueDirectoryManager : DualDomainDeviceIoAutoDisconnector, ILiveDanteExpansionInitComponent
	{

		[ImportingConstructor]
		private AddinQueueDirectoryManager(ConfiguredLiveDanteExpansionDetector detector)
			: base(detector)
		{
		}

	}

	/// <summary>
	/// sends  <seealso cref="ISpecifiesDualDomainDevice"/> to device when changed.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	class CommandInfoDirectoryManager
		: DeviceConfigReapplier
		, ILiveDanteExpansionInitComponent 
	{
	
		/// <summary>
		/// Hands the reapplier the streaming node builder and the shared device driver lookup;
		/// BitmapTreeDirectoryManager calls its ApplyConfigurationToDevice after each configuration
		/// change.
		/// </summary>
		[ImportingConstructor]
		private CommandInfoDirectoryManager
			(
				StreamingNodeBuilder streamingNodeBuilder
			)
			: base
				(
					streamingNodeBuilder
					, DeviceDriverLookup.Instance
				)
		    
		{
		}
	}

	/// <summary>
	/// Builds TDM connections for detected devices through the local-host MADI connection factory
	/// and logs under its own trace source.
	/// </summary>
	[Export(typeof(ILiveDanteExpansionInitComponent))]
	internal sealed class StoreOptionsDirectoryManager
		: TdmConnectionsAutoBuilder
		, ILiveDanteExpansionInitComponent
	{
		private readonly SeverityTraceSource trace =
			 new SeverityTraceSource("MadiConnectionsAutoBuilder", SourceLevels.Information);

		[ImportingConstructor]
		private StoreOptionsDirectoryManager
		(
			  ConfiguredLiveDanteExpansionDetector detector
			, LocalHostMadiConnectionFactory connectionFactory
		)
			: base
			(
				detector
			  , connectionFactory
			)
		{
		}

		/// <summary>
		/// Supplies the base class with this instance's trace source, which is set to Information
		/// level.
		/// </summary>
		protected override SeverityTraceSource Trace { get { return trace; } }

		/// <summary>
		/// Places the remote end of each connection at the MADI terminal of the Live Dante
		/// Expansion device that the host id identifies.
		/// </summary>
		protected override
		Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
		{
			return HostExtensions.BuildMadiTerminalAtLiveDanteExpansionDevice(remoteDeviceHostId);
		}
	}

	/// <summary>
	/// A stream builder bound to the local host environment and the LDE protocol set;
	/// DeploymentSerializerDirectoryManager imports it.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	sealed
	class DeploymentAttributeDirectoryManager : StreamsBuilder
	{

		[ImportingConstructor]
		private DeploymentAttributeDirectoryManager(ISpecifiesLocalHostEnvironment localHostEnvironment)
			: base
				(
					localHostEnvironment
					, LdeProtocols.Instance
				)

		{
		}


	}

	/// <summary>
	/// Builds streams for one Dante device driver, using that device's MADI terminal and its
	/// dual-domain configuration.
	/// </summary>
	internal sealed class TeltanexInvokerDirectoryManager : DeviceTerminalStreamsBuilder
	{
		public TeltanexInvokerDirectoryManager
			(
				DanteDeviceDriver danteDeviceDriver
				,ISpecifiesDualDomainDevice configuration
			)
			: base(danteDeviceDriver, BuildTerminal(danteDeviceDriver), configuration)
		{

		}

		/// <summary>
		/// Static because it is evaluated in the base-constructor argument list, before the
		/// instance exists; a driver without a NetHost throws ArgumentException naming the
		/// parameter.
		/// </summary>
		private static
		Terminal BuildTerminal(DanteDeviceDriver danteDeviceDriver)
		{
			Host host = danteDeviceDriver.NetHost;
			if (host == null)
				throw new ArgumentException("Device has no Host domain", "danteDeviceDriver");
			return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
		}
	}


	/// <summary>
	/// Provides static streams for devices of the Live Dante Expansion classification, using the
	/// shared stream builder and the shared configuration provider.
	/// </summary>
	[Export( typeof( IProvidesStaticStreams ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	sealed
	class DeploymentSerializerDirectoryManager : StaticStreamsProvider
	{

		[ImportingConstructor]
		private DeploymentSerializerDirectoryManager
			(
				DeploymentAttributeDirectoryManager streamsBuilder
				,ComponentAttributeDirectoryManager configurationProvider
			)
			:
			base
			(
				LiveDanteExpansionDeviceClassification.Instance
				, streamsBuilder
				, configurationProvider
			)
		{
		}

		/// <summary>
		/// The base class calls this for each device driver, and each call creates a new builder.
		/// </summary>
		protected override DeviceTerminalStreamsBuilder
		BuildDeviceTerminalStreamsBuilder
			(
				DanteDeviceDriver danteDeviceDriver
				, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration
			)
		{
			return new TeltanexInvokerDirectoryManager(danteDeviceDriver, dualDomainDeviceConfiguration);
		}
	}

	/// <summary>
	/// Reports the maximum number of accessible TDM channels; it starts at 0 and is then set from
	/// the MADI channel count of the limiting sample rate.
	/// </summary>
	sealed
	class StubFactoryDirectoryManager : MaxAccessibleTdmChannelCountReporter
	{
		internal StubFactoryDirectoryManager()
			: base(0, PRIRORA.BulkIO.GenericControl.DanteExpansionMadiResourcesBuilder.Instance())
		{
			// Calling the override here replaces the 0 passed to the base with a computed value as
			// soon as construction finishes.
			RefreshMaximumAccessibleTdmChannels();
		}

		protected override void RefreshMaximumAccessibleTdmChannels()
		{
			MaximumAccessibleTdmChannels =
				GetLimitingSampleRate().MadiConnectionChannelCount();
		}
	}

	/// <summary>
	/// Exposes one LDE dual-domain usage reporter to aggregation, both under its own type and under
	/// the aggregation interface.
	/// </summary>
	[Export]
	[Export( typeof( IProvidesResourcesUsageReportersForAggregation ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	sealed
	class OutlineSettingsDirectoryManager : IProvidesResourcesUsageReportersForAggregation
	{
		private readonly IReportsLdeDualDomainResourcesUsage reporter;

		[ImportingConstructor]
		private OutlineSettingsDirectoryManager
		(
			IReportsLdeDualDomainResourcesUsage reporter
		)
		{
			this.reporter = reporter;
		}

		/// <summary>
		/// The iterator yields exactly one element, the imported reporter, each time it is
		/// enumerated.
		/// </summary>
		public IEnumerable <IReportsDualDomainDeviceResourcesUsage> Reporters
		{
			get
			{
				yield return reporter;
			}
		}
	}

	/// <summary>
	/// Gathers every imported ICommand under one command level named LiveDanteExpansion and hands
	/// that level out as this device's command.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IDeviceCommand))]
	sealed
	class PluginQueueDirectoryManager 
		: InitComponentImporter<ICommand>
		, IDeviceCommand
	{
		private readonly CmdLevel commandLevel = new CmdLevel("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");

		public
		PluginQueueDirectoryManager()
		{
		}

		/// <summary>
		/// Returns the same CmdLevel instance on every call, so commands added after imports are
		/// satisfied are visible through it.
		/// </summary>
		public CmdBase BuildCmd()
		{
			return commandLevel;
		}

		/// <summary>
		/// Base handling runs first; each component's Cmd is then added once, in Components order.
		/// </summary>
		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();
			foreach(ICommand component in Components)
				commandLevel.AddCmd(component.Cmd);
		}
	}

	/// <summary>
	/// An abstract ICommand base whose explicit Cmd always throws NotSupportedException, so reading
	/// Cmd through ICommand fails on any instance that does not re-implement the interface.
	/// </summary>
	internal abstract
	class DockingPaneDirectoryManager : ICommand
	{
		protected
		DockingPaneDirectoryManager()
		{
		}


		CmdBase ICommand.Cmd
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}


	/// <summary>
	/// Registers itself as the provider's single configuration handler and, on each change, drives
	/// the appliers in a fixed order.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ILiveDanteExpansionInitComponent))]
	class BitmapTreeDirectoryManager : IHandlesDualDomainConfiguation,
		ILiveDanteExpansionInitComponent
	{
		private readonly ControlTableDirectoryManager channelsApplier;
		private readonly ConfiguredLiveDanteExpansionDetector detector;
		private readonly CommandInfoDirectoryManager configReapplier;
		private readonly ConfigQueueDirectoryManager configQueue;

		[ImportingConstructor]
		public BitmapTreeDirectoryManager
			(
				ComponentAttributeDirectoryManager configurationProvider
				, ControlTableDirectoryManager channelsApplier
				, ConfiguredLiveDanteExpansionDetector detector
				, CommandInfoDirectoryManager configReapplier
				, ConfigQueueDirectoryManager configQueue
			)
		{
			this.channelsApplier	  = channelsApplier;
			this.detector = detector;
			this.configReapplier = configReapplier;
			this.configQueue = configQueue;

			// If another handler was attached first, this call only logs a warning and this
			// instance receives no notices.
			configurationProvider.SplitTextFile(this);
		}

		/// <summary>
		/// Runs before the provider swaps its stored configuration, so the argument is the old
		/// configuration; it is not used here.
		/// </summary>
		public void HandleConfigurationChanging(ISpecifiesDualDomainDevice configuration)
		{
			configQueue.ExtractMemory();
		}

		/// <summary>
		/// Runs after the swap with the new configuration. Channels are re-applied to the MADI
		/// driver first, then the detector, then the device reapplier; ResolveEditor comes last, so
		/// configQueue sees ExtractMemory before the swap and ResolveEditor after every applier.
		/// </summary>
		public void HandleConfigurationChanged(ISpecifiesDualDomainDevice configuration)
		{
			PriroraAssert.Assert(configuration != null);
			channelsApplier.PrintControl();
			detector.ReapplyConfigurationsToDevices(configuration);
			configReapplier.ApplyConfigurationToDevice(configuration);
			configQueue.ResolveEditor();
		}
	}
	/// <summary>
	/// Provides the local device configuration.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	sealed
	class ComponentAttributeDirectoryManager : IProvidesDualDomainDevices
	{
		/// <summary>
		/// Serves as both the port count and the clamp for tie-line counts;
		/// BuildChannelsConfiguration also splits a total of 64.
		/// </summary>
		private const ushort madiPortCount = 64;

		private const ushort defaultTieLineCount = 0;

		private static readonly SeverityTraceSource trace =
			 new SeverityTraceSource("LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider", SourceLevels.Information);

		/// <summary>
		/// Primary is 64 minus the tie-line count, and secondary is the remainder unless primary is
		/// 0. For example, 16 tie lines give 48 primary and 16 secondary, 0 give 64 and 0, and 64
		/// give 0 and 0.
		/// </summary>
		private static DualDomainChannelsConfiguration
			BuildChannelsConfiguration(ushort tieLineCount)
		{
			var primaryCount = (ushort) (madiPortCount - tieLineCount);
			var secondaryCount = (primaryCount == 0) ? (ushort) 0 : (ushort) (64 - primaryCount);
			return new DualDomainChannelsConfiguration(primaryCount, secondaryCount);
		}


		/// <summary>
		/// The stored configuration; after construction, only Store replaces it.
		/// </summary>
		private PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration current;
		private IHandlesDualDomainConfiguation handler;
		private readonly IProvidesLiveDanteExpansionVirtualTieLineCount tieLineCountProvider;
		/// <summary>
		/// Read once from MadiPortNumberSpecifier, so every configuration built here carries the
		/// same port number.
		/// </summary>
		private readonly int madiPortNumber;

		[ImportingConstructor]
		private ComponentAttributeDirectoryManager
		(
			IProvidesLiveDanteExpansionVirtualTieLineCount tieLineCountProvider
		)
		{
			this.tieLineCountProvider = tieLineCountProvider;
			madiPortNumber = MadiPortNumberSpecifier.MadiPortNumber;


			LiveDanteExpansionDeviceNameProvider.DeviceNameChanged += OnDeviceNameChanged;
			this.tieLineCountProvider.CountChanged += OnTieLineCountChanged;


			// Starts from the default with zero tie lines (64 primary, 0 secondary), not from the
			// provider's count; only Refresh reads that count, on a name or count change.
			current = ProcessEditor;
		}

		private string DeviceName
		{
			get
			{
				// A null name becomes an empty string, so configurations can still be built and
				// compared.
				return LiveDanteExpansionDeviceNameProvider.DeviceName ?? string.Empty;
			}
		}

		/// <summary>
		/// Builds a new default configuration on each read, using the current name and zero tie
		/// lines.
		/// </summary>
		public PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration ProcessEditor
		{
			get
			{
				return new PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration(madiPortNumber, DeviceName, BuildChannelsConfiguration(defaultTieLineCount));
			}
		}

		/// <summary>
		/// Returns the stored configuration, which stays the same object until Store replaces it.
		/// </summary>
		public PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration ExitComponent
		{
			get
			{
				PriroraAssert.Assert(current != null);
				return current;
			}
		}

		private PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration BuildCurrentConfiguration()
		{
			return new PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration( madiPortNumber, DeviceName, BuildChannelsFromTieLineCount());
		}

		private DualDomainChannelsConfiguration
		BuildChannelsFromTieLineCount()
		{
			// Clamps the provider's count at 64 before splitting, so any larger count gives 0
			// primary and 0 secondary.
			return BuildChannelsConfiguration
				   (
					   Math.Min(tieLineCountProvider.Count, madiPortCount)
				   );
		}

		/// <summary>
		/// Stores a configuration from an explicit tie-line count clamped to 64; the next name or
		/// count change rebuilds it from the provider's count.
		/// </summary>
		internal 
		void EnableFunction(int tieLineCount)
		{
			var count = (ushort)Math.Min(tieLineCount, madiPortCount);
			Store(new PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration( madiPortNumber,
			               DeviceName, BuildChannelsConfiguration(count)));
		}

		private
		void Refresh()
		{
			Store(BuildCurrentConfiguration());
		}

		private
		void Store(PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration configuration)
		{
			PriroraAssert.Assert(configuration != null);
			if(current != null && current.Equals(configuration))
				return;

			trace.TraceInformation("Storing {0}.", configuration);

			RaiseConfigurationChanging();

			current = configuration;

			RaiseConfigurationChanged();
		}

		/// <summary>
		/// Accepts one handler; later calls keep the first handler and only log a warning.
		/// </summary>
		internal
		void SplitTextFile(IHandlesDualDomainConfiguation configurationHandler)
		{
			if (handler != null)
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to attach multiple configuration handlers.");
				return;
			}
			handler = configurationHandler;
		}

		public event EventHandler idLength;

		private
		void RaiseConfigurationChanging()
		{
			// Raised before the swap, so idLength subscribers and the handler both see the
			// previous configuration in current.
			if (idLength != null) idLength(this, EventArgs.Empty);
			if(handler != null) handler.HandleConfigurationChanging(current);
		}
		private EventHandler configurationChanged;

		/// <summary>
		/// The add and remove accessors update the delegate with a compare-and-swap loop. Each pass
		/// combines or removes against the value it read and retries if another thread replaced the
		/// field in between, so concurrent subscriptions are not lost.
		/// </summary>
		public event EventHandler ConfigurationChanged
		{
			add
			{
				EventHandler handler = configurationChanged;
				EventHandler chain;
				do
				{
					chain = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(chain, value);
					handler = Interlocked.CompareExchange(ref configurationChanged, newHandler, chain);
				} while (handler != chain);
			}
			remove
			{
				EventHandler handler = configurationChanged;
				EventHandler chain;
				do
				{
					chain = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(chain, value);
					handler = Interlocked.CompareExchange(ref configurationChanged, newHandler, chain);
				} while (handler != chain);
			}
		}

		private
		void RaiseConfigurationChanged()
		{
			// Event subscribers run before the handler, so ControlTableDirectoryManager applies
			// channels from the event and then again when BitmapTreeDirectoryManager's handler
			// calls PrintControl.
			if(configurationChanged != null) configurationChanged(this, EventArgs.Empty);
			if(handler != null) handler.HandleConfigurationChanged(current);
		}

		private
		void OnDeviceNameChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		private
		void OnTieLineCountChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// Returns the stored configuration only when its TDM port number matches, otherwise null.
		/// </summary>
		ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber)
		{
			if (tdmPortNumber != ExitComponent.TdmPortNumber)
				return null;
			return ExitComponent;
		}

		/// <summary>
		/// Compares the device name ordinally and case-sensitively against the stored name and
		/// returns null on any mismatch.
		/// </summary>
		ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(String deviceName)
		{
			if (!string.Equals(deviceName, ExitComponent.DeviceName))
				return null;

			return ExitComponent;
		}
	}

	/// <summary>
	/// Sets the tie-line clamp to maximum while any requirer reports RequiresMaximumVtls, and
	/// clears it otherwise.
	/// </summary>
	[Export(typeof(ILiveDanteExpansionInitComponent))]
	internal sealed
		class ToolboxEditorDirectoryManager
			: ILiveDanteExpansionInitComponent
	{
		private readonly IClampsLiveDanteExpansionVirtualTieLineCount clamp;
		private readonly IRequiresMaximumVirtualTieLines[] requirers;
		private bool clamped;

		[ImportingConstructor]
		private ToolboxEditorDirectoryManager
			(
				[Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount clamp,
				[ImportMany]
				IEnumerable<IRequiresMaximumVirtualTieLines> requirers
			)
		{
			// Without a clamp, or with no requirers, the constructor returns before subscribing,
			// so the component does nothing.
			if (clamp == null)
				return;
			this.requirers = requirers.ToArray();
			
			if (this.requirers.Length == 0)
				return;

			this.clamp = clamp;
			foreach(var requiresMaximumVirtualTieLine in this.requirers)
			{
				requiresMaximumVirtualTieLine.RequiresMaximumVtlsChanged += OnRequiresMaximumVtlsChanged;
			}

			// This is the first evaluation; clamped starts false, so the clamp is called here only
			// if some requirer already needs the maximum.
			UpdateClamp();
		}

		private
		void UpdateClamp()
		{
			// Any re-checks all requirers on each event, whichever one raised it.
			bool connectionsConstrained = requirers.Any(c => c.RequiresMaximumVtls);

			// The clamp is called only on a transition, so repeated events with the same result do
			// not send the setting again.
			if (connectionsConstrained == clamped)
				return;

			clamped = connectionsConstrained;

			clamp.SetClampToMax(clamped);
		}

		private
		void OnRequiresMaximumVtlsChanged(object sender, EventArgs e)
		{
			UpdateClamp();
		}

	}

}
