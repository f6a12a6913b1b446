/*
 * Device drivers for the SB 32.24. The abstract base builds a local ownership enforcer, supplies
 * channel driver providers and adds the TempestBottom and ChannelSwitch IO collections, each sized
 * from the SB_32_24_SpecificationAttribute. The sealed A driver registers the audio collection's
 * per-channel signal parameters into device-level parameters. It tracks the current routing device
 * so that the transmit channel count can be compared with the specified input capacity. It also
 * refreshes channel mapping when any channel switch ComboView value changes. Subscriptions made on
 * routing-device change or IO registration are removed again in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using PRIRORA.SB_32_24.Driver;

namespace PRIRORA.SB_32_24.Driver
{
	/// <summary>
	/// Base device driver class for audio devices
	/// </summary>
	internal abstract class SB_32_24_DeviceDriverBase<TnetParameterId> : DanteDeviceDriver<TnetParameterId>, IOwnable
		where TnetParameterId : struct
	{
		/// <summary>
		/// Built once in the constructor, disposed only in Dispose(true), and read through IOwnable
		/// for its OwnershipContext.
		/// </summary>
		private readonly LocalOwnershipEnforcer<TnetParameterId> localOwnershipEnforcer;

		protected SB_32_24_DeviceDriverBase(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
			: base(host, indexOnHost, resources)
		{
			// The enforcer is assigned before FinishInit is called, so the field is already set
			// during the rest of initialization.
			localOwnershipEnforcer = this.BuildLocalOwnershipEnforcer<TnetParameterId>();
			FinishInit();
		}

		/// <summary>
		/// Subclasses choose which parameter holds the local ownership state; BuildChannelSwitchIO
		/// hands it to every channel switch input's enforcer.
		/// </summary>
		protected abstract LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter();

		/// <summary>
		/// This is an explicit interface member, so callers reach it only through IOwnable; the
		/// cast to the non-generic enforcer exposes OwnershipContext.
		/// </summary>
		IOwnershipContext IOwnable.OwnershipContext => ((LocalOwnershipEnforcer)localOwnershipEnforcer).OwnershipContext;

		protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder() => 
			new CommandSetBuilderType(base.Resources);

		/// <summary>
		/// TempestBottom IO is built before ChannelSwitch IO; either step does nothing when its
		/// specified count is zero.
		/// </summary>
		protected override void BuildAndRegisterMiscIO()
		{
			BuildTempestBottomIO();
			BuildChannelSwitchIO();
		}

		public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers() =>
			new InputAudioChannelDriversProvider(this);

		public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers() =>
			new OutputAudioChannelDriversProvider(this);

		/// <summary>
		/// Return an enumerable of objects that collectively expose this device's audio metering services.
		/// </summary>
		public override IEnumerable<IMeterable> MeteredComponents =>
			GetInputAudioChannelDrivers().RoutingMappedChannels
			.Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels)
			.Cast<IMeterable>();

		/// <summary>
		/// The finally block makes base disposal run even if disposing the enforcer throws; a
		/// finalizer-path call (disposing false) leaves the enforcer alone.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					localOwnershipEnforcer.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private static ushort GetChannelSwitchCount(SB_32_24_SpecificationAttribute specification) => 
			specification.ChannelSwitchCount;

		private static ushort GetDanteModuleCount(SB_32_24_SpecificationAttribute specification) => 
			specification.DanteModuleCount;

		private void BuildTempestBottomIO()
		{
			// The selector delegate picks the DanteModuleCount property out of the specification
			// attribute that GetValue resolves for this driver.
			ushort danteModuleCount = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, GetDanteModuleCount);

			// With a zero count no TempestBottom collection is built or attached at all.
			if (danteModuleCount != 0)
			{
				// The builder is only needed while attaching, so the using block disposes it right
				// after the collection is attached.
				using (var tempest = new MemoryScopeBuilderType { Count = danteModuleCount, Resources = Resources })
				{
					BuildAndAttachDeviceIOCollection(SubHostId.TempestBottom, tempest);
				}
			}
		}

		private void BuildChannelSwitchIO()
		{
			ushort channelSwitchCount = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, GetChannelSwitchCount);

			if (channelSwitchCount != 0)
			{
				using (var channelSwitch = new AssistantFactoryBuilderType { Count = channelSwitchCount, Resources = Resources })
				{
					var inputs = BuildAndAttachDeviceIOCollection(SubHostId.ChannelSwitch, channelSwitch);

					// The parameter is fetched once and shared by all channel switch inputs.
					var localOwnershipState = GetLocalOwnershipStateParameter();

					// Cast throws InvalidCastException if any input of the collection is not a
					// ChannelSwitchInput.
					inputs.Inputs.Cast<ChannelSwitchInput>().ForEach(input => input.BuildLocalOwnershipEnforcer(localOwnershipState));
				}
			}
		}
	}

	[DeviceContracts]
	[SB_32_24_Specification(32,16,0,0,8,8,2,4, ImplementsRenraTroProtocol = true)]
	[DeviceClassification("SB 32.24",false)]
	internal sealed class SB_32_24_A_DeviceDriver : SB_32_24_DeviceDriverBase<DeviceParameterId>
	{
		/// <summary>
		/// Kept so that event handlers can be detached from the same device on the next change and
		/// in Dispose.
		/// </summary>
		private RoutingDevice routingDevice;
		private DeviceSampleRateHandler routingDeviceSampleRateHandler;

		public SB_32_24_A_DeviceDriver(IHostsDevices host, ushort indexOnHost, ResourceImporter resources)
			: base(host, indexOnHost, resources)
		{
		}

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver", true);
		public override SeverityTraceSource Trace => traceSource;

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() =>
			new PluginSiteBuilderType(Resources);

		/// <summary>
		/// Handlers are detached from the previous routing device first. The new references are
		/// then fetched and attached, the transmit count is recomputed, and only then does base
		/// handling run.
		/// </summary>
		protected override void HandleRoutingDeviceChanged()
		{
			if (routingDeviceSampleRateHandler != null)
			{
				routingDeviceSampleRateHandler.LatestStatusChanged -= OnSampleRateStatusChanged;
			}

			if (routingDevice != null)
			{
				routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= OnTxChannelsChanged;
			}

			if (DanteRoutingDeviceHost != null)
			{
				routingDevice = DanteRoutingDeviceHost.RoutingDevice;
				// The null-conditional gives a null handler when the host currently has no routing
				// device, which the attach step below then skips.
				routingDeviceSampleRateHandler = DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
			}

			if (routingDevice != null)
			{
				routingDevice.DeviceTxChannels.HasObtainedChannelsChanged += OnTxChannelsChanged;
			}

			if (routingDeviceSampleRateHandler != null)
			{
				routingDeviceSampleRateHandler.LatestStatusChanged += OnSampleRateStatusChanged;
			}

			// Recomputing here makes the comparison reflect the new device at once instead of
			// waiting for its next channel event.
			UpdateTxChannelCount();

			base.HandleRoutingDeviceChanged();
		}

		private void OnTxChannelsChanged(object sender, EventArgs e) => UpdateTxChannelCount();

		private void OnSampleRateStatusChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Feeds the current transmit channel count into the comparison's first operand. For
		/// example, 40 transmit channels against a capacity of 48 makes IsLessThan true.
		/// </summary>
		private void UpdateTxChannelCount()
		{
			// The "is var" pattern always matches, so the null checks are what actually guard the
			// parameter; nothing is set when there is no routing device.
			if (GetDeviceParameter<ComparisonDeviceParameter>(DeviceParameterId.MultichannelImplementationMask) is var comparisonParameter && comparisonParameter != null && routingDevice != null)
			{
				comparisonParameter.SetObjectOne(routingDevice.DeviceTxChannels.AllChannels.Count());
			}
		}

		/// <summary>
		/// Base registration runs first so that the Audio collection exists before its channels are
		/// wired into device parameters.
		/// </summary>
		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);

			var audioIO = GetDeviceIOCollection(SubHostId.Audio);

			RegisterSampleRateMask(audioIO);
			RegisterSignalPresentParameters(audioIO);
			RegisterSignalFlagParameters(audioIO);

			RegistryTokenBuilderType.AllocateTemplate<SB_32_24_A_DeviceDriver>(this, DomainId.Local);

			SetUpChannelCountComparison();
			SubscribeChannelSwitchParameters();
		}

		protected override LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter() => 
			GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.LocalOwnershipEnabled);

		public void RegisterSampleRateMask(DeviceIOCollection collection)
		{
			var sampleRateMaskParam = ParametersById[DeviceParameterId.SampleRateMask].NetParameter as IntParameter;

			// Every audio input must be a LineQueueBuilderType; Cast throws on the first one that
			// is not.
			foreach (var inputChannelFct in collection.Inputs.Cast<LineQueueBuilderType>())
			{
				inputChannelFct.GenerateAssemblyAndClearCommand(sampleRateMaskParam);
			}
		}

		private void RegisterSignalPresentParameters(DeviceIOCollection collection)
		{
			// ToArray materializes the per-input SignalPresent parameters once, so both
			// registrations below receive the same array.
			var ioParams = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
			{
				collection.Inputs.Cast<LineQueueBuilderType>().Select(input => ((DanteDeviceIO<AnalogueInputParameterId>)input).GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.SignalPresent))
			}).ToArray();

			GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.GreenLedOn).RegisterSwitchParameters(ioParams);
			GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.SignalPresent).RegisterSwitchParameters(ioParams);
		}

		private void SubscribeChannelSwitchParameters()
		{
			// The ChannelSwitch collection is absent when the specified switch count is zero, and
			// then nothing is subscribed.
			if (GetDeviceIOCollection(SubHostId.ChannelSwitch) is var channelSwitch && channelSwitch != null)
			{
				Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
				{
					channelSwitch.Inputs.Cast<ChannelSwitchInput>().Select(next => next.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.ComboView))
				}).ForEach(parameter => parameter.ValueUpdated += OnChannelSwitchValueUpdated);
			}
		}

		/// <summary>
		/// Mirrors SubscribeChannelSwitchParameters with the same parameter selection so that every
		/// handler added there is removed; called from Dispose.
		/// </summary>
		private void UnsubscribeChannelSwitchParameters()
		{
			if (GetDeviceIOCollection(SubHostId.ChannelSwitch) is var channelSwitch && channelSwitch != null)
			{
				Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
				{
					channelSwitch.Inputs.Cast<ChannelSwitchInput>().Select(next => next.GetDeviceParameter<SwitchDeviceParameter>(ChannelSwitchInputParameterId.ComboView))
				}).ForEach(parameter => parameter.ValueUpdated -= OnChannelSwitchValueUpdated);
			}
		}

		/// <summary>
		/// A change on any ComboView switch refreshes the routing channel mapping before raising
		/// the metered-components update. MeteredComponents is itself built from the routing-mapped
		/// channels.
		/// </summary>
		private void OnChannelSwitchValueUpdated(object sender, ParameterValueEventArgs<bool> e)
		{
			RefreshRoutingDeviceChannelMapping();

			OnMeteredComponentsUpdated();
		}

		/// <summary>
		/// Sets the capacity side of the comparison once during IO registration;
		/// UpdateTxChannelCount supplies the other side whenever the transmit channels change.
		/// </summary>
		private void SetUpChannelCountComparison()
		{
			var comparisonParameter = GetDeviceParameter<ComparisonDeviceParameter>(DeviceParameterId.MultichannelImplementationMask);

			comparisonParameter.SetComparisonFunction(IsLessThan);

			ushort audioInputCount = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, GetAudioInputCount);
			ushort rensaviaInputCount = SB_32_24_SpecificationAttribute.GetValue<ushort>(this, GetRensaviaInputCount);

			// The two ushort counts add as int, which the int checks in IsLessThan need. For
			// example, 32 audio inputs and 16 RENSAVIA inputs give a capacity of 48.
			comparisonParameter.SetObjectTwo(audioInputCount + rensaviaInputCount);
		}

		/// <summary>
		/// Returns false unless both operands are boxed ints. For example, 40 and 48 give true,
		/// while 48 and 48, a null or a ushort operand give false.
		/// </summary>
		private static bool IsLessThan(object first, object second) => first is int a && second is int b && a < b;

		private static ushort GetAudioInputCount(SB_32_24_SpecificationAttribute specification) => specification.AudioInputCount;

		private static ushort GetRensaviaInputCount(SB_32_24_SpecificationAttribute specification) => specification.RensaviaInputCount;

		/// <summary>
		/// Collects several flag parameters per input through SelectMany and one overload flag per
		/// output, so HasSignal is the logical OR over all of them.
		/// </summary>
		public void RegisterSignalFlagParameters(DeviceIOCollection collection)
		{
			var ioParams = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
			{
				collection.Inputs.Cast<LineQueueBuilderType>().SelectMany(input => input.InsertDockingPaneAndClearCommand),
				collection.Outputs.Cast<QueueManagerBuilderType>().Select(output => output.SignalOverloadFlagParameter)
			}).ToArray();

			GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.HasSignal).RegisterSwitchParameters(ioParams);
		}

		/// <summary>
		/// Handlers are removed and references cleared before the base dispose in finally, so no
		/// routing-device event can reach this driver afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (routingDeviceSampleRateHandler != null)
					{
						routingDeviceSampleRateHandler.LatestStatusChanged -= OnSampleRateStatusChanged;
						routingDeviceSampleRateHandler = null;
					}

					if (routingDevice != null)
					{
						routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= OnTxChannelsChanged;
						routingDevice = null;
					}

					UnsubscribeChannelSwitchParameters();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Exported for MEF composition as a DeviceDriverFactory; the private importing constructor
		/// receives the A classification from the container.
		/// </summary>
		[Export(typeof(DeviceDriverFactory))]
		internal sealed class Factory : DiskBuilderType<SB_32_24_A_DeviceDriver>
		{
			[ImportingConstructor]
			private Factory(SB_32_24_A_DeviceClassification classification)
				: base(classification)
			{
			}

			/// <summary>
			/// Each call creates a new driver for the given host and index, passing lastSyncObject
			/// as its resources.
			/// </summary>
			protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) =>
				new SB_32_24_A_DeviceDriver(host, indexOnHost, lastSyncObject);
		}
	}
}
