/*
 * Supplies, for each analogue output parameter id, the type of the factory that builds it, from
 * one static map that the ParameterFactories override returns to every instance. The first five
 * entries use the same factory types as the analogue input maps, and only Muted is specific to
 * outputs.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;

    using TempestDante.IODevice.Construction;
    using TempestDante.IODevice.Control;

    /// <summary>
    /// Maps each analogue output parameter to the factory that builds it.
    /// </summary>
    internal sealed class ActionContextMethodTree : ParameterFactoryLookup<AnalogueOutputParameterId>
    {

        /// <summary>
        /// Values are factory types, not factory instances, and several ids share one type. The
        /// initializer calls Add for each entry, so listing an id twice throws when the type is
        /// first initialized.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> ParameterFactoryMap = new Dictionary<AnalogueOutputParameterId, Type>
                                                     {
                                                         { AnalogueOutputParameterId.PortName, typeof(StringParameterFactory)}, 
                                                         { AnalogueOutputParameterId.ChatNickName, typeof(StringParameterFactory)}, 
                                                         { AnalogueOutputParameterId.ResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory)}, 
                                                         { AnalogueOutputParameterId.Meter, typeof(MeterSlotParameterFactory)}, 
                                                         { AnalogueOutputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory)},
                                                         { AnalogueOutputParameterId.Muted, typeof(SwitchParameterFactory)}
            };
        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            // Returns the shared dictionary itself, not a copy, so a change made through it would
            // reach every instance.
            get { return ParameterFactoryMap; }
        }
    }
}
