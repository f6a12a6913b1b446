/*
 * Supplies the factory type for each analogue output channel parameter id to the
 * ParameterFactoryLookup base through the ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class MenuHelperMethodTree : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// The first five entries pair the same ids with the same factory types as the analogue
        /// input tables in ToolboxDesignerMethodTree and ViewSerializerMethodTree. The two
        /// indicator ids use SwitchParameterFactory. A duplicate key would make Dictionary.Add
        /// throw when the type initializes.
        /// </summary>
        static readonly Dictionary<AnalogueOutputParameterId, Type> parameterFactories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            { AnalogueOutputParameterId.ChannelName, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.ChannelNameNotMatchingMeterLabel, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.InitialiseChannelName, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueOutputParameterId.Slot, typeof(MeterSlotParameterFactory) },
            { AnalogueOutputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueOutputParameterId.CompensationOverrideStateIndicator, typeof(SwitchParameterFactory) },
            { AnalogueOutputParameterId.AmberLockStateIndicator, typeof(SwitchParameterFactory) },
        };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
