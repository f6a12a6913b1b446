/*
 * Maps each analogue output parameter id to the factory type that builds it. The
 * ParameterFactories override returns one static table to the base ParameterFactoryLookup.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ConditionResolverDatabaseEditor : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// Label and Name both use the string factory, and NameResetMacro uses the nested factory
        /// of ResetLabelMacroDeviceParameter. The table is built once per type and shared by all
        /// instances, so editing it changes every lookup.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> factories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            { AnalogueOutputParameterId.Label, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.Name, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.NameResetMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueOutputParameterId.SlotMeter, typeof(MeterSlotParameterFactory) },
            { AnalogueOutputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueOutputParameterId.TrimSwitch, typeof(SwitchParameterFactory) }
        };
    }
}
