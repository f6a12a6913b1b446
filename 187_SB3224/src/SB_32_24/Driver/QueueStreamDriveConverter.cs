/*
 * Implements a device driver that, once its IO is built and registered, collects parameters from
 * each input and output and registers them with aggregate parameters it holds. Switch parameters
 * from every input go to a clear-all parameter and an OR parameter. Gain-compensation parameters
 * go to a recalibrate-all parameter, and that set is rebuilt whenever any input's analogue mode
 * changes. Overload flags from inputs and outputs go to a second OR parameter. The driver also
 * follows the routing device supplied by the host and pushes its transmit channel count into a
 * comparison whose threshold comes from the specification attribute. Dispose undoes the event
 * subscriptions made along these paths.
 */
using PRIRORA;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice.Validators;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Driver for SB 32.24 implementing the 'A' variant
	/// </summary>
	[SB_32_24_Specification(
		32,
		16,
		0,
		0,
		8,
		8,
		2,
		4,
		ImplementsRenraTroProtocol = true
	)]
	[DeviceContractsAttribute]
	[DeviceClassification("SB 32.24", false)]
	internal sealed class QueueStreamDriveConverter : ProjectDriveConverter, IHasRecalibrateAllParameter
	{
		/// <summary>
		/// Set in BuildIOParameters before the base builds IO. The registration, refresh and
		/// dispose paths all read this field rather than fetching the collection again.
		/// </summary>
		private DeviceIOCollection inputCollection;
		private List<DeviceParameter> deviceParameters;
		private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
		private EnumeratedParametersCollection<DeviceParameterId> enumeratedParameters;
		private LogicalOrDeviceParameter attentionOrParameter;
		private LogicalOrDeviceParameter signalOverloadOrParameter;
		private MultiSwitchStateDeviceParameter clearAllAttentionParameter;
		private MultiSwitchStateDeviceParameter recalibrateAllParameter;
		/// <summary>
		/// Operand one is the routing device's transmit channel count and operand two the
		/// specification threshold. UpdateTxChannelCount tolerates this being null through a
		/// null-conditional call; InitialiseChannelCountComparison requires it to be non-null.
		/// </summary>
		private ComparisonDeviceParameter txChannelCountComparison;
		private OwnershipMacroDeviceParameter firstOwnershipMacro;
		private OwnershipMacroDeviceParameter secondOwnershipMacro;
		private OwnershipMacroDeviceParameter thirdOwnershipMacro;
		private LocalOwnershipStateDeviceParameter localOwnershipParameter;
		private IntDeviceParameter sharedInputParameter;
		/// <summary>
		/// The routing device and sample rate handler are cached so that handlers attached in
		/// HandleRoutingDeviceChanged can be detached from the same instances on the next change or
		/// in Dispose.
		/// </summary>
		private RoutingDevice routingDevice;
		private DeviceSampleRateHandler sampleRateHandler;

		/// <summary>
		/// Both sources are shared by all instances; the second logs at Information level and is
		/// the one returned by InfoTrace.
		/// </summary>
		private static readonly SeverityTraceSource TraceSource =
			new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver");

		private static readonly SeverityTraceSource InfoTraceSource =
			new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)", SourceLevels.Information);

		/// <summary>
		/// Initializes a new instance of the QueueStreamDriveConverter class
		/// </summary>
		public QueueStreamDriveConverter(IHostsDevices host, ushort indexOnHost)
			: base(host, indexOnHost)
		{
		}

		public override SeverityTraceSource Trace => TraceSource;
		public override SeverityTraceSource InfoTrace => InfoTraceSource;

		/// <summary>
		/// Factory for this driver: CreateDevice returns a new QueueStreamDriveConverter bound to
		/// the given host and index.
		/// </summary>
		internal sealed class FunctionTokenDriveConverter
			: MenuItemDictionaryDriveConverter<QueueStreamDriveConverter>
		{
			internal FunctionTokenDriveConverter(SB_32_24_A_DeviceClassification classification)
				: base(classification)
			{
			}

			protected override DeviceDriverBase CreateDevice(IHostsDevices host,
			                                                 ushort indexOnHost)
			{
				return new QueueStreamDriveConverter(host, indexOnHost);
			}
		}

		public override DeviceParameter GetClearAllAttentionDeviceParameter()
		{
			return this.clearAllAttentionParameter;
		}

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			return new ToolboxManagerDriveConverter();
		}

		protected override void HandleRoutingDeviceChanged()
		{
			// Detaching from the cached objects first means a repeated routing change does not
			// leave handlers on the old objects or attach twice to the same ones.
			if (this.sampleRateHandler != null)
			{
				this.sampleRateHandler.StatusChanged -= this.OnSampleRateStatusChanged;
			}

			if (this.routingDevice != null)
			{
				this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -=
					this.OnTxChannelsObtainedChanged;
			}

			// With no host, the cached references are left as they were, so the handlers just
			// removed are added back to the same objects. If the host is present but has no
			// routing device, both references become null.
			if (this.DanteRoutingDeviceHost != null)
			{
				this.routingDevice = this.DanteRoutingDeviceHost.RoutingDevice;
				this.sampleRateHandler = this.DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
			}

			if (this.routingDevice != null)
			{
				this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged +=
					this.OnTxChannelsObtainedChanged;
			}

			if (this.sampleRateHandler != null)
			{
				this.sampleRateHandler.StatusChanged += this.OnSampleRateStatusChanged;
			}

			// Pushes the count for the current device at once rather than waiting for the next
			// HasObtainedChannelsChanged event. With no routing device, the comparison keeps its
			// last operand.
			this.UpdateTxChannelCount();

			base.HandleRoutingDeviceChanged();
		}

		private void OnTxChannelsObtainedChanged(object sender, EventArgs e)
		{
			this.UpdateTxChannelCount();
		}

		private void OnSampleRateStatusChanged(object sender, EventArgs e)
		{
		}

		private void UpdateTxChannelCount()
		{
			if (this.routingDevice == null)
				return;

			// Counts by enumerating AllChannels. For example, 24 channels sets operand one to 24,
			// which is below the threshold of 32, so the comparison holds.
			this.txChannelCountComparison?.SetObjectOne(this.routingDevice.DeviceTxChannels.AllChannels.Count());
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return this.renraTroParametersBuilder;
		}

		protected override void HandleBuiltAndRegisteredIO()
		{
			// Each of these steps pulls parameters from the inputs of the collection captured in
			// BuildIOParameters. Each asserts that the collection is non-null, so all of them
			// depend on BuildIOParameters having run first.
			this.ViewDialogAndAddCommand(this.inputCollection);
			this.RegisterAttentionSwitchParameters(this.inputCollection);
			this.RegisterAnalogueInputModeHandlers();
			this.OrderIconAndAddCommand(this.inputCollection);

			// Null macros are dropped, so OrderResource receives between zero and three
			// parameters. The same array is passed for both Domain1 and Domain3.
			OwnershipMacroDeviceParameter[] parameters = new[]
			                                             {
				                                             this.firstOwnershipMacro,
				                                             this.secondOwnershipMacro,
				                                             this.thirdOwnershipMacro
			                                             }.WhereNotNull()
			                                              .ToArray();

			AssemblyCollectionDriveConverter.OrderResource(this,
			                                               parameters,
			                                               DomainId.Domain1);
			AssemblyCollectionDriveConverter.OrderResource(this,
			                                               parameters,
			                                               DomainId.Domain3);

			// InitialiseChannelCountComparison dereferences txChannelCountComparison without a
			// null check, so that parameter must exist by this point.
			this.InitialiseChannelCountComparison();
			this.SubscribeChannelSwitches();

			base.HandleBuiltAndRegisteredIO();
		}

		protected override void BuildIOParameters()
		{
			this.inputCollection = base.GetDeviceIOCollection(SubHostId.Inputs);

			base.BuildIOParameters();
		}

		public override Snapshot TakeSnapshotOfDeviceParameters()
		{
			EnumeratedParametersCollection<DeviceParameterId> collection = this.enumeratedParameters;

			// Returns null, not an empty snapshot, when no enumerated collection exists.
			return collection?.TakeSnapshotOfParameters();
		}

		protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot)
		{
			EnumeratedParametersCollection<DeviceParameterId> collection = this.enumeratedParameters;

			if (collection == null)
				return;

			// The collection is put into its recall order before the snapshot is applied. When
			// there is no collection, the snapshot is ignored.
			collection.OrderForSnapshotRecall()
			          .ApplySnapshot(snapshot);
		}

		protected override void AttachDeviceParameters(Host netHost)
		{
			// Base parameters are attached first; null entries in deviceParameters are skipped.
			base.AttachDeviceParameters(netHost);

			foreach (DeviceParameter requestedParameter in this.deviceParameters.WhereNotNull())
			{
				this.AttachParameter(requestedParameter);
			}
		}

		protected override LocalOwnershipStateDeviceParameter GenerateMethodAndAddCommand()
		{
			return this.localOwnershipParameter;
		}

		public void ViewDialogAndAddCommand(DeviceIOCollection ioCollection)
		{
			PriroraAssert.Assert(ioCollection != null);

			// Cast throws if any input is not an AspectScopeDriveConverter. Every input receives
			// the same sharedInputParameter instance.
			foreach (AspectScopeDriveConverter input in ioCollection.Inputs.Cast<AspectScopeDriveConverter>())
			{
				input.FindProjectAndAddCommand(this.sharedInputParameter);
			}
		}

		private void RegisterAttentionSwitchParameters(DeviceIOCollection ioCollection)
		{
			PriroraAssert.Assert(ioCollection != null);

			// The switches of each input are flattened into one array. For example, 32 inputs with
			// one switch each give 32 entries, and the same array is registered with both the
			// clear-all and the OR parameters.
			BoolDeviceParameter<bool>[] switchParameters
				= Enumerables.Flatten(ioCollection.Inputs.Cast<AspectScopeDriveConverter>()
				                                  .Select(input => input.SortPaneAndAddCommand))
				             .ToArray();

			this.clearAllAttentionParameter.RegisterSwitchParameters(switchParameters);
			this.attentionOrParameter.RegisterSwitchParameters(switchParameters);
		}

		private void RegisterAnalogueInputModeHandlers()
		{
			PriroraAssert.Assert(this.inputCollection != null);

			// Builds the recalibrate set once up front, then hooks every input's mode parameters
			// so that later mode changes rebuild it.
			this.RefreshRecalibrateSwitchParameters();

			foreach (EnumDeviceParameter<AnalogueInputMode> parameter in
				Enumerables.Flatten(this.inputCollection.Inputs.Cast<AspectScopeDriveConverter>()
				                        .Select(input => input.SearchDirectoryAndAddCommand))
				           .ToArray())
			{
				parameter.ValueUpdated += this.OnAnalogueInputModeUpdated;
			}
		}

		private void OnAnalogueInputModeUpdated(object sender, EventArgs e)
		{
			this.RefreshRecalibrateSwitchParameters();
		}

		private void RefreshRecalibrateSwitchParameters()
		{
			ResetGainCompensationDeviceParameter[] parameters =
				Enumerables.Flatten(this.inputCollection.Inputs.Cast<AspectScopeDriveConverter>()
				                        .Select(input => input.CloneProcessAndAddCommand))
				           .ToArray();

			// Deregistering everything before registering replaces the set instead of adding
			// duplicates on each mode change. The list is rebuilt from every input, not only the
			// one that changed.
			this.recalibrateAllParameter.DeregisterAllSwitchParameters();
			this.recalibrateAllParameter.RegisterSwitchParameters(parameters);
		}

		private void SubscribeChannelSwitches()
		{
			DeviceIOCollection ioCollection = base.GetDeviceIOCollection(SubHostId.ChannelSwitches);

			if (ioCollection != null)
			{
				// SubscribeChannelSwitches and UnsubscribeChannelSwitches walk the ChannelSwitches
				// collection the same way, so the handlers added here are the ones removed in
				// Dispose. A null collection is skipped.
				Enumerables.Flatten(ioCollection.Inputs
				                                .Cast<ChannelSwitchInput>()
				                                .Select(input => input.EnabledParameter))
				           .ForEach(this.SubscribeChannelSwitch);
			}
		}

		private void UnsubscribeChannelSwitches()
		{
			DeviceIOCollection ioCollection = base.GetDeviceIOCollection(SubHostId.ChannelSwitches);

			if (ioCollection != null)
			{
				Enumerables.Flatten(ioCollection.Inputs
				                                .Cast<ChannelSwitchInput>()
				                                .Select(input => input.EnabledParameter))
				           .ForEach(this.UnsubscribeChannelSwitch);
			}
		}

		private void OnChannelSwitchEnabledUpdated(object sender, ParameterValueEventArgs<bool> e)
		{
			// A channel switch change first refreshes the routing device's channel mapping and
			// then reports the metered components as updated.
			base.RefreshRoutingDeviceChannelMapping();
			base.OnMeteredComponentsUpdated();
		}

		/// <summary>
		/// The comparison holds only when both operands are ints and the first is smaller. The
		/// second operand is the specification's audio plus RENSAVIA input counts. With the attribute's
		/// 32 and 0 that makes 32, so the check holds while fewer than 32 transmit channels are
		/// reported.
		/// </summary>
		private void InitialiseChannelCountComparison()
		{
			this.txChannelCountComparison.SetComparisonFunction(
				(first, second) => first is int && second is int && (int)first < (int)second);
			ushort audioInputCount = SB_32_24_SpecificationAttribute.GetValue(this, specification => specification.AudioInputCount);
			ushort rensaviaInputCount = SB_32_24_SpecificationAttribute.GetValue(this, specification => specification.RensaviaInputCount);
			this.txChannelCountComparison.SetObjectTwo(audioInputCount + rensaviaInputCount);
		}

		public void OrderIconAndAddCommand(DeviceIOCollection ioCollection)
		{
			PriroraAssert.Assert(ioCollection != null);

			// Flags from every input are combined with the overload flag of every output into one
			// array for the OR parameter. Cast throws if an input or output has an unexpected
			// type.
			BoolDeviceParameter<bool>[] connectIconParameters
				= Enumerables.Flatten<BoolDeviceParameter<bool>>(
					             ioCollection.Inputs
					                         .Cast<AspectScopeDriveConverter>()
					                         .SelectMany(input => input.EnableProjectAndAddCommand),
					             ioCollection.Outputs
					                         .Cast<EditorAttributeDriveConverter>()
					                         .Select(output => output.SignalOverloadFlagParameter))
				             .ToArray();

			this.signalOverloadOrParameter.RegisterSwitchParameters(connectIconParameters);
		}

		protected override void Dispose(bool disposing)
		{
			// The finally block makes base.Dispose run even if detaching a handler throws.
			try
			{
				if (disposing)
				{
					// Clearing the fields after detaching means a second Dispose skips these
					// steps.
					if (this.sampleRateHandler != null)
					{
						this.sampleRateHandler.StatusChanged -= this.OnSampleRateStatusChanged;
						this.sampleRateHandler = null;
					}

					if (this.routingDevice != null)
					{
						this.routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -=
							this.OnTxChannelsObtainedChanged;
						this.routingDevice = null;
					}

					this.UnsubscribeChannelSwitches();

					// Mirrors RegisterAnalogueInputModeHandlers. It is skipped when
					// BuildIOParameters never ran and the field is still null.
					if (this.inputCollection != null)
					{
						foreach (EnumDeviceParameter<AnalogueInputMode> parameter in
							Enumerables.Flatten(this.inputCollection.Inputs.Cast<AspectScopeDriveConverter>()
							                        .Select(input => input.SearchDirectoryAndAddCommand))
							           .ToArray())
						{
							parameter.ValueUpdated -= this.OnAnalogueInputModeUpdated;
						}
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private void SubscribeChannelSwitch(BoolDeviceParameter<bool> parameter)
		{
			parameter.ValueUpdated += this.OnChannelSwitchEnabledUpdated;
		}

		private void UnsubscribeChannelSwitch(BoolDeviceParameter<bool> parameter)
		{
			parameter.ValueUpdated -= this.OnChannelSwitchEnabledUpdated;
		}

		public override string ParameterNamePrefix => "SB_32_24.DeviceA.";
		protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter => this.localOwnershipParameter;

		/// <summary>
		/// Exposes the aggregate whose switch set RefreshRecalibrateSwitchParameters rebuilds on
		/// every analogue mode change.
		/// </summary>
		public MultiSwitchStateDeviceParameter RecalibrateAllParameter => this.recalibrateAllParameter;
	}
}
