/*
 * Configures a device's I/O. It supplies the builders for GPI, diagnostic-event and audio
 * channels. After the base class has built the I/O, it links per-channel parameters to device-wide
 * parameters. BuildAndRegisterIO drives everything and stores the node I/O collection in a field
 * that the registration helpers and the input-mode handler read later, so those helpers depend on
 * it running first. Gain-compensation links are rebuilt whenever an input's mode changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.Action.General;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	internal abstract class ContextQueueConditionSet
		: ServerQueueConditionSet<DeviceParameterId>, IProvidesAnalogueGainConditioning
	{
		/// <summary>
		/// Holds the node sub-host I/O assigned in BuildAndRegisterIO. It is null until then, so
		/// the helpers below must not run earlier.
		/// </summary>
		private DeviceIOCollection nodeIO;

		protected ContextQueueConditionSet(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges) : base(args, channelRanges)
		{
		}


		public IntDeviceParameter OperatingLevel
		{
			get { return GetDeviceParameter<IntDeviceParameter>(DeviceParameterId.OperatingLevel); }
		}

		public SwitchDeviceParameter AutoPadEnable
		{
			get { return GetDeviceParameter<SwitchDeviceParameter>(DeviceParameterId.AutoPadEnable); }
		}
		


		protected override DeviceIOBuilder GetGpiChannelsBuilder()
		{
			// The input and output counts come from the device specification values picked by
			// these selectors, not from fixed numbers.
			return new ProjectTableConditionSet
			{
				InputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, spec => spec.GpiInputCount),
				OutputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, spec => spec.GpiOutputCount)
			};
		}

		protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
		{
			return new ConfigStackConditionSet();
		}


		/// <summary>Creates the DeviceIO objects and
		/// registers them</summary>
		protected override void BuildAndRegisterIO(Host netHost)
		{
			// Construct I/O parameters etc
			base.BuildAndRegisterIO(netHost);

			// This must follow the base call, because the base call builds the I/O that this
			// lookup returns.
			nodeIO = GetDeviceIOCollection(SubHostId.Node);

			nodeIO.Inputs.Cast<AssemblyProviderConditionSet>().HideEmulator(this);

			// These helpers read the nodeIO field just assigned, so their place after the lookup
			// matters.
			RegisterActiveChannelSwitches();
			RegisterGainCompensationResetUpdates();
			ReduceLineAndPublishAssistant(nodeIO);
			this.AttachDialog();
			this.DeployCommand();

			this.PublishAssistant();
		}

		private void RegisterActiveChannelSwitches()
		{
			// The input and output Active switches are joined into one array. With 8 inputs and 4
			// outputs, for example, all 12 switches are registered with both the channel-count
			// parameter and the common-active parameter.
			var analogueSwitchParameters = new IEnumerable<BoolDeviceParameter<bool>>[]
			{
				nodeIO.Inputs.Cast<QueueConverterConditionSet>().Select(input => input.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Active)),
				nodeIO.Outputs.Cast<AspectListConditionSet>().Select(output => output.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.Active))
			}.Flatten().ToArray();

			GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ActiveAudioChannelCount)
				.RegisterSwitchParameters(analogueSwitchParameters);

			GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.CommonAudioChannelActive)
				.RegisterSwitchParameters(analogueSwitchParameters);
		}

		private void RegisterGainCompensationResetUpdates()
		{
			RegisterGainCompensationResets();

			// Each input's mode parameter is subscribed, so any later mode change rebuilds the
			// gain-compensation reset registrations.
			foreach (var modeParam in new[]
			{
				nodeIO.Inputs.Cast<QueueConverterConditionSet>().Select(input => input.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode))
			}.Flatten().ToArray())
			{
				modeParam.ValueUpdated += OnInputModeUpdated;
			}
		}

		private void OnInputModeUpdated(object sender, EventArgs e)
		{
			RegisterGainCompensationResets();
		}

		private void RegisterGainCompensationResets()
		{
			var allProgainSettings = new[]
			{
				nodeIO.Inputs.Cast<QueueConverterConditionSet>().Select(input => input.DisposeBuilderAndPublishAssistant)
			}.Flatten().ToArray();

			var changedProgainSwitch = GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ResetAllGainCompensation);
			// Clearing the registrations first makes each rebuild replace the previous set instead
			// of adding duplicates on every mode change.
			changedProgainSwitch.DeregisterAllSwitchParameters();
			BoolDeviceParameter<bool>[] progainSwitchParameters = allProgainSettings;
			changedProgainSwitch.RegisterSwitchParameters(progainSwitchParameters);
		}

		public void ReduceLineAndPublishAssistant(DeviceIOCollection deviceIO)
		{
			var signalPresenceSwitches = new IEnumerable<BoolDeviceParameter<bool>>[]
			{
				deviceIO.Inputs.Cast<QueueConverterConditionSet>().SelectMany(input => input.AddGroupAndPublishAssistant),
				deviceIO.Outputs.Cast<AspectListConditionSet>().Select(output => output.SignalOverloadFlagParameter)
			}.Flatten().ToArray();

			GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.CommonAudioChannelSignalOverload).RegisterSwitchParameters(signalPresenceSwitches);
		}

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			return new AssemblyTableConditionSet();
		}
	}
}
