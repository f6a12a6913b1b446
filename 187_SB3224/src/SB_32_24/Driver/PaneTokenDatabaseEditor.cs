/*
 * Maps the six analogue output parameter ids to their factory types. Name and Label share the
 * string factory, and Level uses the meter slot factory. SignalClipFlag uses the signal overload
 * flag factory, and Mute uses the switch factory. Outputs have no gain, compensation or ownership
 * entries, unlike the analogue input table.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    internal sealed class AnalogueOutputParameterFactoryLookup
        : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Static and shared. The property below returns this same instance to every caller.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> factories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            {
                AnalogueOutputParameterId.Name,
                typeof(StringParameterFactory)
            },
            {
                AnalogueOutputParameterId.Label,
                typeof(StringParameterFactory)
            },
            {
                AnalogueOutputParameterId.ResetLabel,
                typeof(ResetLabelMacroDeviceParameter.Factory)
            },
            {
                AnalogueOutputParameterId.Level,
                typeof(MeterSlotParameterFactory)
            },
            {
                AnalogueOutputParameterId.SignalClipFlag,
                typeof(SignalOverloadFlagParameterFactory)
            },
            {
                AnalogueOutputParameterId.Mute,
                typeof(SwitchParameterFactory)
            }
        };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
