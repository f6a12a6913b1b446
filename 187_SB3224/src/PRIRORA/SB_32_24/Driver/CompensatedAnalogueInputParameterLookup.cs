/*
 * Tells the shared parameter-factory lookup which factory type builds each parameter of a
 * compensated analogue input. The table covers label, metering, overload, phantom, mode, gain,
 * pad, filter, phase and ownership parameters per input; the compensated gains get their own
 * factory type while the device gains use the plain gain factory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
	internal sealed class CompensatedAnalogueInputParameterLookup : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
	{
		public CompensatedAnalogueInputParameterLookup()
		{
		}

		/// <summary>
		/// Static and read-only, so every instance shares one table built once when the type
		/// initializes; ids must stay unique, because the collection initializer calls Add and a
		/// repeated id would throw during initialization. Values are factory types rather than
		/// instances, and several ids share a type: MicGain, LineGain, DeviceMicGain and
		/// DeviceLineGain all map to GainParameterFactory.
		/// </summary>
		private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> parameterFactories = new Dictionary<CompensatedAnalogueInputParameterId, Type>
		{
			{ CompensatedAnalogueInputParameterId.Label, typeof(StringParameterFactory) },
			{ CompensatedAnalogueInputParameterId.DefaultLabel, typeof(StringParameterFactory) },
			{ CompensatedAnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ CompensatedAnalogueInputParameterId.Meter, typeof(MeterSlotParameterFactory) },
			{ CompensatedAnalogueInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
			{ CompensatedAnalogueInputParameterId.PhantomPower, typeof(SwitchParameterFactory) },
			{ CompensatedAnalogueInputParameterId.InputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
			{ CompensatedAnalogueInputParameterId.MicGain, typeof(GainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.LineGain, typeof(GainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.Pad, typeof(SwitchParameterFactory) },
			{ CompensatedAnalogueInputParameterId.HighPassFilter, typeof(SwitchParameterFactory) },
			{ CompensatedAnalogueInputParameterId.PhaseInvert, typeof(SwitchParameterFactory) },
			{ CompensatedAnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ CompensatedAnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ CompensatedAnalogueInputParameterId.CompensatedMicGain, typeof(CompensatedGainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.DeviceMicGain, typeof(GainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.CompensatedLineGain, typeof(CompensatedGainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.DeviceLineGain, typeof(GainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.OverloadLatch, typeof(LatchingFlagDeviceParameter.Factory) }
		};

		protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}
}
