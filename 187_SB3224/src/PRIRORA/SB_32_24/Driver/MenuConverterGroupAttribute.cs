/*
 * Maps the six analogue output parameter ids to factory types. The two names use
 * StringParameterFactory, the name reset uses the label reset macro, signal presence uses the
 * meter slot, overload uses the overload flag, and module fitted uses a switch.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class MenuConverterGroupAttribute : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Unlike the analogue input tables, this one has no gain, ownership or latch entries.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> parameterFactories = new Dictionary<
            AnalogueOutputParameterId, Type>() { {AnalogueOutputParameterId.PhysicalName, typeof(
            StringParameterFactory) }, {AnalogueOutputParameterId.VirtualName, typeof(StringParameterFactory) }, {
            AnalogueOutputParameterId.VirtualNameReset, typeof(ResetLabelMacroDeviceParameter.Factory) }, {
            AnalogueOutputParameterId.AudioSignalPresent, typeof(MeterSlotParameterFactory) }, {
            AnalogueOutputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) }, {
            AnalogueOutputParameterId.ExpandableModuleFitted, typeof(SwitchParameterFactory) } };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
