/*
 * Static table that tells the analogue input lookup which factory type builds each analogue input
 * parameter id. The one dictionary is created at type initialisation and returned by the
 * ParameterFactories override for every instance, so entries cannot differ per input. Factory
 * types are shared across ids: gain and trim both use GainParameterFactory, and each read-only
 * compensation id reuses the factory of its writable counterpart.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_32_24.Driver.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Holds no instance state; every instance exposes the same static map of id to factory type.
	/// </summary>
	sealed class AnalogueInputParameterFactories : ParameterFactoryLookup<AnalogueInputParameterId>
	{
		/// <summary>
		/// Keys must be distinct: a repeated id in this collection initializer makes Dictionary.Add
		/// throw during type initialisation, which surfaces as a TypeInitializationException on
		/// first use of the class. The entries group into labelling (user, default and the
		/// reset-label macro), metering and overload, mute, mode, gain and trim, power and phantom
		/// power, owner name and state, and gain compensation. The compensation group has a
		/// writable and a read-only variant of compensated gain, compensating trim gain and the
		/// reset command, plus two latching flags.
		/// </summary>
		private static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories = new Dictionary<AnalogueInputParameterId, Type>()
		                                                                       {
		                                                                           {AnalogueInputParameterId.LATE_USER_LABEL, typeof (StringParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_DEFAULT_LABEL, typeof (StringParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_LABEL, typeof (ResetLabelMacroDeviceParameter.Factory)},
		                                                                           {AnalogueInputParameterId.LATE_METER_SLOT, typeof (MeterSlotParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_SIGNAL_OVERLOAD_FLAG, typeof (SignalOverloadFlagParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_MUTE, typeof (SwitchParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_MODE, typeof (AnalogueInputModeDeviceParameter.ParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_GAIN, typeof (GainParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_TRIM, typeof (GainParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_POWER, typeof (SwitchParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_PHANTOM_POWER, typeof (SwitchParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_GAIN_COMPENSATION_ID, typeof (IntParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_COMPENSATION_ENABLED, typeof (SwitchParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_OWNER_NAME, typeof (OwnerNameDeviceParameter.Factory)},
		                                                                           {AnalogueInputParameterId.LATE_OWNER_STATE, typeof (LocalOwnershipStateDeviceParameter.Factory)},
		                                                                           {AnalogueInputParameterId.LATE_COMPENSATED_GAIN, typeof (CompensatedGainParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_COMPENSATING_TRIM_GAIN, typeof (CompensatingTrimGainParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_RESET_GAIN_COMPENSATION_COMMAND, typeof (ResetGainCompensationDeviceParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_COMPENSATED_GAIN_RO, typeof (CompensatedGainParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_COMPENSATING_TRIM_GAIN_RO, typeof (CompensatingTrimGainParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_RESET_GAIN_COMPENSATION_COMMAND_RO, typeof (ResetGainCompensationDeviceParameterFactory)},
		                                                                           {AnalogueInputParameterId.LATE_COMPENSATED_GAIN_FLAG, typeof (LatchingFlagDeviceParameter.Factory)},
		                                                                           {AnalogueInputParameterId.LATE_COMPENSATING_TRIM_FLAG, typeof (LatchingFlagDeviceParameter.Factory)}
		                                                                       };

		/// <summary>
		/// Returns the shared static instance rather than a copy, so a change made through it would
		/// show in every instance on every thread.
		/// </summary>
		protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}
}
