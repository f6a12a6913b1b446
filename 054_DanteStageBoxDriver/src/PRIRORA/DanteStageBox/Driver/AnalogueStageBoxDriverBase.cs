/*
 * Base for analogue stage box drivers: it exposes device-level parameters and supplies the GPI,
 * diagnostic and audio IO builders. Its main work happens in BuildAndRegisterIO. After the base
 * builds the IO, it takes the audio IO collection and links device-wide aggregate parameters to
 * per-channel ones: attention clear-all and any-attention, recalibrate-all, any-signal-clipped,
 * ownership macros and gain compensation resetters. The registration methods depend on analogueIO,
 * which only BuildAndRegisterIO sets. They also assume every input is an
 * UncompensatedInputChannelDriver and every output an OutputChannelDriver, because the casts throw
 * otherwise.
 */
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteStageBox.Driver
{
	internal abstract class AnalogueStageBoxDriverBase : StageBoxDeviceDriver<DeviceParameterId>, IProvidesAnalogueGainConditioning
	{
		/// <summary>
		/// Null until BuildAndRegisterIO assigns it.
		/// </summary>
		private DeviceIOCollection analogueIO;

		protected AnalogueStageBoxDriverBase(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges)
			: base(args, channelRanges)
		{
		}

		public IntDeviceParameter OperatingLevel
		{
			get
			{
				return this.GetDeviceParameter<IntDeviceParameter>(
					DeviceParameterId.OperatingLevel);
			}
		}

		public SwitchDeviceParameter AutoPadEnable
		{
			get
			{
				return this.GetDeviceParameter<SwitchDeviceParameter>(
					DeviceParameterId.AutoPadEnable);
			}
		}

		public override DeviceParameter GetClearAllAttentionDeviceParameter()
		{
			return this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(
				DeviceParameterId.AttentionClearAll);
		}

		/// <summary>
		/// GPI input and output counts come from the DeviceSpecificationAttribute on the concrete
		/// driver type.
		/// </summary>
		protected override DeviceIOBuilder GetGpiChannelsBuilder()
		{
			return new IndexedChannelDeviceIOBuilder
			{
				InputCount = DeviceSpecificationAttribute.GetValue<ushort>(
					this, s => s.GpiInputCount),

				OutputCount = DeviceSpecificationAttribute.GetValue<ushort>(
					this, s => s.GpiOutputCount)
			};
		}

		protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
		{
			return new StageBoxDiagnosticEventsBuilder();
		}

		/// <summary>
		/// The base call has to come first, because the audio IO collection is fetched from what it
		/// registers.
		/// </summary>
		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);

			this.analogueIO = this.GetDeviceIOCollection(SubHostId.Audio);

			// Every analogue input must be an IGainChannel or this cast throws.
			GainConditioningExtensions.ApplyGainConditioning(
				this.analogueIO.Inputs.Cast<IGainChannel>(), this);

			// These run after gain conditioning and in this order, all using the collection
			// fetched above.
			this.RegisterAttentionParameters();
			this.RegisterMicModeHandlers();
			this.RegisterSignalOverloadFlags(this.analogueIO);
			OwnershipMacroExtensions.ConnectChannelOwnershipMacros(this);
			OwnershipMacroExtensions.ConnectGpoOwnershipMacros(this);
			StageBoxDriverExtensions.RegisterGainCompensationResetters(this);
		}

		/// <summary>
		/// One array, inputs first and then outputs, is registered with both the clear-all switch
		/// and the any-attention OR.
		/// </summary>
		private void RegisterAttentionParameters()
		{
			BoolDeviceParameter<bool>[] attentionParameters =
				this.analogueIO.Inputs.Cast<UncompensatedInputChannelDriver>()
				    .Select<UncompensatedInputChannelDriver, BoolDeviceParameter<bool>>(
					    d => d.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Attention))
				    .Concat(
					    this.analogueIO.Outputs.Cast<OutputChannelDriver>()
					        .Select(o => o.GetDeviceParameter<SwitchDeviceParameter>(AnalogueOutputParameterId.Attention)))
				    .ToArray();
			
			this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AttentionClearAll)
				.RegisterSwitchParameters(attentionParameters);

			this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnyAttentionEngaged)
				.RegisterSwitchParameters(attentionParameters);
		}

		/// <summary>
		/// Registers once now, then again each time any input's mode changes.
		/// </summary>
		private void RegisterMicModeHandlers()
		{
			this.RegisterOverloadStateParameters();

			foreach (AnalogueInputModeDeviceParameter changer in
				this.analogueIO.Inputs.Cast<UncompensatedInputChannelDriver>()
				    .Select(v => v.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.Mode))
				    .ToArray()
				)
			{
				changer.ValueUpdated += this.OnMicModeValueUpdated;
			}
		}

		private void OnMicModeValueUpdated(object sender, System.EventArgs e)
		{
			this.RegisterOverloadStateParameters();
		}

		/// <summary>
		/// Clearing first stops stale entries piling up: if channel 3 switches to Mic, its line
		/// reset is dropped and its mic reset is registered, and every other channel's reset is
		/// registered again too.
		/// </summary>
		private void RegisterOverloadStateParameters()
		{
			ResetGainCompensationDeviceParameter[] resetParameters =
				this.analogueIO.Inputs.Cast<UncompensatedInputChannelDriver>().Select(c => c.IncreaseBuilderAndReplaceDomain).ToArray();

			MultiSwitchStateDeviceParameter s =
				this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.RecalibrateAll);

			s.DeregisterAllSwitchParameters();

			s.RegisterSwitchParameters(resetParameters);
		}

		/// <summary>
		/// Up to three flags per input and one per output feed the any-signal-clipped OR, since
		/// inputs leave out the flags they lack.
		/// </summary>
		public void RegisterSignalOverloadFlags(DeviceIOCollection deviceIO)
		{
			BoolDeviceParameter<bool>[] overloadParameters =
				deviceIO.Inputs.Cast<UncompensatedInputChannelDriver>().SelectMany(c => c.OverloadFlagParameters)
				        .Concat(
					        deviceIO.Outputs.Cast<OutputChannelDriver>().Select(
						        o => o.SignalOverloadFlagParameter)).ToArray();

			this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnySignalClipped)
			    .RegisterSwitchParameters(overloadParameters);
		}

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			return new AudioChannelDeviceIOBuilder();
		}
	}
}
