/*
 * Maps analogue output parameter ids to factory types for names, temporary labels, name reset,
 * metering, overload and two mute switches. The static table reaches the ParameterFactoryLookup
 * base through the ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class SymbolTableGroupAttribute : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Both mute ids share SwitchParameterFactory. Keys must stay unique, since a duplicate
        /// throws during static initialization and the class then cannot load.
        /// </summary>
        static readonly Dictionary<AnalogueOutputParameterId, Type> parameterFactories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            { AnalogueOutputParameterId.Name, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.TemporaryLabel, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.ResetNames, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueOutputParameterId.SignalMeter, typeof(MeterSlotParameterFactory) },
            { AnalogueOutputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueOutputParameterId.SignalMute, typeof(SwitchParameterFactory) },
            { AnalogueOutputParameterId.SignalSoloBroadcastMute, typeof(SwitchParameterFactory) },
        };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            get { return SymbolTableGroupAttribute.parameterFactories; }
        }
    }
}
