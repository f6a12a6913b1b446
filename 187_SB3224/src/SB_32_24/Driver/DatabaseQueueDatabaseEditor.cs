using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Maps each analogue input parameter to the factory type that builds it.
    /// </summary>
    internal sealed class DatabaseQueueDatabaseEditor
        : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        private static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>
        {
            {
                AnalogueInputParameterId.DeviceName,
                typeof(StringParameterFactory)
            },
            {
                AnalogueInputParameterId.Label,
                typeof(StringParameterFactory)
            },
            {
                AnalogueInputParameterId.ResetLabelMacro,
                typeof(ResetLabelMacroDeviceParameter.Factory)
            },
            {
                AnalogueInputParameterId.Level,
                typeof(MeterSlotParameterFactory)
            },
            {
                AnalogueInputParameterId.SignalOverloadFlag,
                typeof(SignalOverloadFlagParameterFactory)
            },
            {
                AnalogueInputParameterId.Switch,
                typeof(SwitchParameterFactory)
            },
            {
                AnalogueInputParameterId.AnalogueGainMode,
                typeof(AnalogueInputModeDeviceParameter.ParameterFactory)
            },
            {
                AnalogueInputParameterId.RequestedGain,
                typeof(GainParameterFactory)
            },
            {
                AnalogueInputParameterId.ActualGain,
                typeof(GainParameterFactory)
            },
            {
                AnalogueInputParameterId.Phantom48VPower,
                typeof(SwitchParameterFactory)
            },
            {
                AnalogueInputParameterId.LowCutSwitch,
                typeof(SwitchParameterFactory)
            },
            {
                AnalogueInputParameterId.LowCutFrequencyRaw,
                typeof(IntParameterFactory)
            },
            {
                AnalogueInputParameterId.PadSwitch,
                typeof(SwitchParameterFactory)
            },
            {
                AnalogueInputParameterId.OwnerName,
                typeof(OwnerNameDeviceParameter.Factory)
            },
            {
                AnalogueInputParameterId.LocalOwnershipState,
                typeof(LocalOwnershipStateDeviceParameter.Factory)
            },
            {
                AnalogueInputParameterId.CompensatedGain,
                typeof(CompensatedGainParameterFactory)
            },
            {
                AnalogueInputParameterId.CompensatedTrimGain,
                typeof(CompensatingTrimGainParameterFactory)
            },
            {
                AnalogueInputParameterId.ResetGainCompensation,
                typeof(PRIRORA.SB_32_24.Driver.Construction.ResetGainCompensationDeviceParameterFactory)
            },
            {
                AnalogueInputParameterId.ActualCompensatedGain,
                typeof(CompensatedGainParameterFactory)
            },
            {
                AnalogueInputParameterId.ActualCompensatedTrimGain,
                typeof(CompensatingTrimGainParameterFactory)
            },
            {
                AnalogueInputParameterId.ResetActualGainCompensation,
                typeof(PRIRORA.SB_32_24.Driver.Construction.ResetGainCompensationDeviceParameterFactory)
            },
            {
                AnalogueInputParameterId.CompensatedGainClipping,
                typeof(LatchingFlagDeviceParameter.Factory)
            },
            {
                AnalogueInputParameterId.ShadowedGainClipping,
                typeof(LatchingFlagDeviceParameter.Factory)
            }
        };

        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
