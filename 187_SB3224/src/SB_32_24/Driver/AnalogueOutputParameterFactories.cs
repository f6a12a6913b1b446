/*
 * Maps the six analogue output parameter ids to factory types, for the analogue output lookup to
 * read through ParameterFactories.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace SB_32_24.Driver
{
    sealed class AnalogueOutputParameterFactories : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Every key here has a same-named analogue input id that uses the same factory type.
        /// Outputs carry only labelling, meter slot, overload flag and mute, with no gain, power,
        /// ownership or compensation entries. A duplicate key would make type initialisation throw.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> parameterFactories = new Dictionary<AnalogueOutputParameterId, Type>()
                                                                                                 {
                                                                                                     {AnalogueOutputParameterId.LATE_USER_LABEL, typeof (StringParameterFactory)},
                                                                                                     {AnalogueOutputParameterId.LATE_DEFAULT_LABEL, typeof (StringParameterFactory)},
                                                                                                     {AnalogueOutputParameterId.LATE_LABEL, typeof (ResetLabelMacroDeviceParameter.Factory)},
                                                                                                     {AnalogueOutputParameterId.LATE_METER_SLOT, typeof (MeterSlotParameterFactory)},
                                                                                                     {AnalogueOutputParameterId.LATE_SIGNAL_OVERLOAD_FLAG, typeof (SignalOverloadFlagParameterFactory)},
                                                                                                     {AnalogueOutputParameterId.LATE_MUTE, typeof (SwitchParameterFactory)}
                                                                                                 };

        /// <summary>
        /// Expression-bodied return of the one static map, shared by all instances.
        /// </summary>
        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
