using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using IO = PRIRORA.SolraLor;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Driver for the SB_32_24_A and other SuperBridge A devices.
	/// </summary>
	[DeviceContracts]
	[SB_32_24_Specification(32, 16, 0, 0, 8, 8, 2, 4, ImplementsRenraTroProtocol=true)]
	[DeviceClassification("SB 32.24", addBrand : false)]
	internal sealed class SB_32_24_A_DeviceDriver :
		MemoryTokenMethodTree<DeviceParameterId>
	{
		/// <summary>
		/// Construct a new device driver for an SB_32_24.
		/// </summary>
		public SB_32_24_A_DeviceDriver(
			IHostsDevices host, ushort indexOnHost)
			: base(
				host, indexOnHost)
		{
			// no other initialization
		}

		private DeviceIOCollection danteInputsAndOutputs;
		private RoutingDevice routingDevice;
		private DeviceSampleRateHandler sampleRateHandler;

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource(
				"SB_32_24.Driver.SB_32_24_A_DeviceDriver");

		private static readonly SeverityTraceSource infoTrace =
			new SeverityTraceSource(
				"SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)",
				SourceLevels.Information);

		/// <summary>
		/// A trace source for general trace, such as device or
		/// network events.  May be null.
		/// </summary>
		public override SeverityTraceSource Trace
		{
			get
			{
				return trace;
			}
		}

		/// <summary>
		/// Specialized trace source for getting non-error trace.  May be null.
		/// </summary>
		public override SeverityTraceSource InfoTrace
		{
			get
			{
				return infoTrace;
			}
		}

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			return new EditorSettingsMethodTree();
		}

		/// <summary>
		/// Handlers are detached from the old routing device and sample rate handler before the new
		/// ones are taken, so a change never leaves a handler attached twice or bound to a stale
		/// device.
		/// </summary>
		protected override void HandleRoutingDeviceChanged()
		{
			if (this.sampleRateHandler != null)
			{
				this.sampleRateHandler.StatusChanged -=
					this.HandleSampleRateStatusChanged;
			}
			if (this.routingDevice != null)
			{
				this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -=
					this.HandleTxChannelsChanged;
			}
			// When the host has no routing device, the previous references are kept and subscribed
			// again.
			if (base.DanteRoutingDeviceHost != null)
			{
				this.routingDevice =
					base.DanteRoutingDeviceHost.RoutingDevice;
				this.sampleRateHandler =
					base.DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
			}
			if (this.routingDevice != null)
			{
				this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged +=
					this.HandleTxChannelsChanged;
			}
			if (this.sampleRateHandler != null)
			{
				this.sampleRateHandler.StatusChanged +=
					this.HandleSampleRateStatusChanged;
			}
			// The count is refreshed at once, because no channels-changed event may fire for
			// channels already obtained.
			this.UpdateTxChannelCount();

			base.HandleRoutingDeviceChanged();
		}

		private void HandleTxChannelsChanged(
			object sender, EventArgs e)
		{
			this.UpdateTxChannelCount();
		}

		private void HandleSampleRateStatusChanged(
			object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs on routing changes and on the channels-changed event, and reads the host's routing
		/// device directly, not the stored one.
		/// </summary>
		private void UpdateTxChannelCount()
		{
			var txChCountParameter =
				base.GetDeviceParameter<ComparisonDeviceParameter>(
					DeviceParameterId.SuperBridgeTxChannelCount);
			if (txChCountParameter != null
				&& base.DanteRoutingDeviceHost != null)
			{
				// Object one is the live transmit channel count; object two, the expected count,
				// is set in SetupTxChannelCountComparison.
				txChCountParameter.SetObjectOne(
					DanteRoutingDeviceHost.RoutingDevice.DeviceTxChannels
						.AllChannels.Count());
			}
		}

		protected override void BuildAndRegisterIO(IO.Domains.Host netHost)
		{
			// The base build must run first, since it creates the IO collection read next.
			base.BuildAndRegisterIO(netHost);

			this.danteInputsAndOutputs = base.GetDeviceIOCollection(
				SubHostId.DanteInputsAndOutputsSubHostId);

			this.SetupRouteSwitchPolarity(this.danteInputsAndOutputs);
			this.SetupSignalPresence(this.danteInputsAndOutputs);
			// Needs danteInputsAndOutputs to be set, so it must follow the assignment above.
			this.SetupInputModeHandling();
			this.SetupAnyClip(this.danteInputsAndOutputs);
			AspectTableMethodTree.PublishLine(
				this, DomainId.RensaviaInterfaceDomainId);
			AspectTableMethodTree.PublishLine(
				this, DomainId.AudioOutputDomainId);
			// Object two is set here, after the IO is built; UpdateTxChannelCount may already have
			// set object one.
			this.SetupTxChannelCountComparison();
			// Route switches are subscribed last, so a switch update cannot refresh the channel
			// mapping before the rest of the setup is done.
			this.SubscribeRouteSwitches();
		}

		protected override LocalOwnershipStateDeviceParameter DisableAspectAndPublishLine()
		{
			return base.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(
				DeviceParameterId.OwnershipState);
		}

		/// <summary>
		/// Pass the route switch polarity parameter to the inputs.
		/// </summary>
		/// <param name="inputsAndOutputs">Inputs to set up.</param>
		public void SetupRouteSwitchPolarity(DeviceIOCollection inputsAndOutputs)
		{
			PriroraAssert.Assert(
				inputsAndOutputs != null);
			var routeSwitchPolarityParameter =
				(base.ParametersById[DeviceParameterId.RouteSwitchPolarity] as IntDeviceParameter);
			// The cast assumes every input in the collection is a DriveDictionaryMethodTree; any
			// other type throws.
			foreach (DriveDictionaryMethodTree input in inputsAndOutputs.Inputs.Cast<DriveDictionaryMethodTree>())
			{
				input.DeploySelectionAndPublishLine(
					routeSwitchPolarityParameter);
			}
		}

		/// <summary>
		/// Register the input signal switch parameters with the signal
		/// presence and analogue input clip parameters.
		/// </summary>
		/// <param name="inputsAndOutputs">Inputs to set up.</param>
		private void SetupSignalPresence(DeviceIOCollection inputsAndOutputs)
		{
			PriroraAssert.Assert(
				inputsAndOutputs != null);
			// Analogue Inputs
			var analogueInputSwitchParameters =
				Enumerables.Flatten(
					new[]
					{
						inputsAndOutputs.Inputs.Cast<DriveDictionaryMethodTree>()
							.Select(input => input.GetDeviceParameter<SwitchDeviceParameter>(
								AnalogueInputParameterId.SignalPresence))
					})
					.ToArray();
			// The same switch array feeds both the signal presence state and the analogue any clip
			// OR.
			base.GetDeviceParameter<MultiSwitchStateDeviceParameter>(
					DeviceParameterId.SignalPresence)
				.RegisterSwitchParameters(analogueInputSwitchParameters);
			base.GetDeviceParameter<LogicalOrDeviceParameter>(
				DeviceParameterId.AnalogueInputAnyClip)
				.RegisterSwitchParameters(analogueInputSwitchParameters);
		}

		private void SetupInputModeHandling()
		{
			PriroraAssert.Assert(this.danteInputsAndOutputs != null);
			this.RegisterGainCompensationParameters();
			// Each input's mode change triggers a full reregistration of the gain compensation
			// set, since a mode change may change which parameter ExtractGroupAndPublishLine
			// returns.
			foreach (AnalogueInputModeDeviceParameter inputModParam in
						Enumerables.Flatten(
							new[]
							{
								this.danteInputsAndOutputs.Inputs.Cast<DriveDictionaryMethodTree>()
									.Select(input => input.GetDeviceParameter<AnalogueInputModeDeviceParameter>(
										AnalogueInputParameterId.InputMode))
							})
							.ToArray())
			{
				inputModParam.ValueUpdated +=
					this.HandleInputModeUpdated;
			}
		}

		private void HandleInputModeUpdated(object sender, EventArgs e)
		{
			this.RegisterGainCompensationParameters();
		}

		private void RegisterGainCompensationParameters()
		{
			var analogueInputGainCompParameters =
				Enumerables.Flatten(
					new[]
					{
						this.danteInputsAndOutputs.Inputs.Cast<DriveDictionaryMethodTree>()
							.Select(input => input.ExtractGroupAndPublishLine)
					})
					.ToArray();
			var infinityPresenceStateParameter =
				base.GetDeviceParameter<MultiSwitchStateDeviceParameter>(
					DeviceParameterId.InfinityPresenceState);
			// Everything is deregistered first, so a repeat call after a mode change does not
			// register the same switches twice.
			infinityPresenceStateParameter.DeregisterAllSwitchParameters();
			infinityPresenceStateParameter.RegisterSwitchParameters(
				analogueInputGainCompParameters);
		}

		private void SubscribeRouteSwitches()
		{
			var channelSwitchInputs = base.GetDeviceIOCollection(
				SubHostId.RoutesSubHostId);
			if (channelSwitchInputs != null)
			{
				// When the routes sub host is missing, nothing is subscribed; the unsubscribe
				// below skips in the same way.
				Enumerables.Flatten(
					new[]
					{
						channelSwitchInputs.Inputs.Cast<ChannelSwitchInput>()
							.Select(input => input.GetDeviceParameter<SwitchDeviceParameter>(
								ChannelSwitchInputParameterId.SwitchState))
					})
					.ForEach(this.SubscribeRouteSwitch);
			}
		}

		private void UnsubscribeRouteSwitches()
		{
			var channelSwitchInputs = base.GetDeviceIOCollection(
				SubHostId.RoutesSubHostId);
			if (channelSwitchInputs != null)
			{
				Enumerables.Flatten(
					new[]
					{
						channelSwitchInputs.Inputs.Cast<ChannelSwitchInput>()
							.Select(input => input.GetDeviceParameter<SwitchDeviceParameter>(
								ChannelSwitchInputParameterId.SwitchState))
					})
					.ForEach(this.UnsubscribeRouteSwitch);
			}
		}

		private void HandleRouteSwitchUpdated(
			object sender,
			IO.ParameterValueEventArgs<bool> e)
		{
			// A route switch change can change which channels are routed, so the mapping is
			// refreshed before metered components are reported.
			base.RefreshRoutingDeviceChannelMapping();
			base.OnMeteredComponentsUpdated();
		}

		private void SetupTxChannelCountComparison()
		{
			var txChCountParameter =
				base.GetDeviceParameter<ComparisonDeviceParameter>(
					DeviceParameterId.SuperBridgeTxChannelCount);
			txChCountParameter.SetComparisonFunction(
				(object first,
				 object second) =>
				{
					// True only when both values are ints and the live count is below the expected
					// one, e.g. 40 against 40 gives false and 38 against 40 gives true; any
					// non-int value gives false.
					return
						first is int
						&& second is int
						&& (int)first < (int)second;
				});
			var audioInputCount =
				SB_32_24_SpecificationAttribute.GetValue(
					this, attr => attr.AudioInputCount);
			var rensavia3InputCount =
				SB_32_24_SpecificationAttribute.GetValue(
					this, attr => attr.RensaviaInputCount);
			// With the specification attribute on this class, audio inputs 32 plus RENSAVIA inputs 8
			// gives an expected count of 40, assuming those are the AudioInputCount and
			// RensaviaInputCount arguments.
			txChCountParameter.SetObjectTwo(
				(audioInputCount + rensavia3InputCount));
		}

		/// <summary>
		/// Register the clip parameters of all inputs and the signal
		/// overload flags of all outputs with the any clip parameter.
		/// </summary>
		/// <param name="inputsAndOutputs">Inputs and outputs to set up.</param>
		public void SetupAnyClip(DeviceIOCollection inputsAndOutputs)
		{
			// Inputs may give several clip parameters each, while outputs give one overload flag
			// each; all are ORed into AnyClip.
			var analogueInputClipParams = Enumerables.Flatten(
				new[]
				{
					inputsAndOutputs.Inputs
						.Cast<DriveDictionaryMethodTree>()
						.SelectMany(input => input.CloseStubAndPublishLine),
					inputsAndOutputs.Outputs.Cast<AddinHelperMethodTree>()
						.Select(output => output.SignalOverloadFlagParameter)
				})
				.ToArray();
			base.GetDeviceParameter<LogicalOrDeviceParameter>(
				DeviceParameterId.AnyClip)
				.RegisterSwitchParameters(analogueInputClipParams);
		}

		/// <summary>
		/// Dispose unmanaged and managed resources in the dispose pattern.
		/// </summary>
		/// <param name="disposing">True if disposing, false if
		/// called from finalize.</param>
		protected override void Dispose(bool disposing)
		{
			// The finally block makes sure base disposal runs even when unsubscribing throws.
			try
			{
				if (disposing)
				{
					if (this.sampleRateHandler != null)
					{
						this.sampleRateHandler.StatusChanged -=
							this.HandleSampleRateStatusChanged;
						// References are cleared so a later HandleRoutingDeviceChanged does not
						// detach from them a second time.
						this.sampleRateHandler = null;
					}
					if (this.routingDevice != null)
					{
						this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -=
							this.HandleTxChannelsChanged;
						this.routingDevice = null;
					}
					this.UnsubscribeRouteSwitches();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Begin handling value updates of the parameter.
		/// </summary>
		/// <param name="parameter">Parameter to handle.</param>
		private void SubscribeRouteSwitch(BoolDeviceParameter<bool> parameter)
		{
			parameter.ValueUpdated +=
				this.HandleRouteSwitchUpdated;
		}

		/// <summary>
		/// Stop handling value updates of the parameter.
		/// </summary>
		/// <param name="parameter">Parameter to stop handling.</param>
		private void UnsubscribeRouteSwitch(BoolDeviceParameter<bool> parameter)
		{
			parameter.ValueUpdated -=
				this.HandleRouteSwitchUpdated;
		}

		/// <summary>
		/// Factory class to produce SB_32_24_A device driver instances.
		/// </summary>
		internal sealed class Factory :
			PartitionLayoutMethodTree<SB_32_24_A_DeviceDriver>
		{
			/// <summary>
			/// Construct a new factory based on the given device class.
			/// </summary>
			/// <param name="deviceClassification">Device class that refers to this
			/// factory.</param>
			internal Factory(
				SB_32_24_A_DeviceClassification deviceClassification)
				: base(
					deviceClassification)
			{
				// no other initialization
			}

			protected override DeviceDriverBase CreateDevice(
				IHostsDevices host, ushort indexOnHost)
			{
				return new SB_32_24_A_DeviceDriver(host, indexOnHost);
			}
		}
	}
}
