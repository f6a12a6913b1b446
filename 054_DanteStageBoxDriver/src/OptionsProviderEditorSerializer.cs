/*
 * Maps each analogue output parameter id to the factory type that creates its device parameter.
 * The table holds two titles with string factories, a reset-label macro, a post-processing meter
 * and overload flag, and two mute switches. The static table is shared by all instances and
 * reaches the base lookup through ParameterFactories.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class OptionsProviderEditorSerializer : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// The route and global mute ids share SwitchParameterFactory, so they differ only by id. A
        /// repeated key would throw when the type is first used.
        /// </summary>
        static readonly Dictionary<AnalogueOutputParameterId, Type> factories = new Dictionary<AnalogueOutputParameterId, Type>
		{
			{ AnalogueOutputParameterId.OutputChannelTitleStandard, typeof(StringParameterFactory) },
			{ AnalogueOutputParameterId.LoudspeakerTitle, typeof(StringParameterFactory) },
			{ AnalogueOutputParameterId.OutputChannelResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ AnalogueOutputParameterId.OutputSlotMeterPostProcessing, typeof(MeterSlotParameterFactory) },
			{ AnalogueOutputParameterId.OverloadSummaryFlagPostProcessing, typeof(SignalOverloadFlagParameterFactory) },
			{ AnalogueOutputParameterId.ChannelRouteMuteSwitch, typeof(SwitchParameterFactory) },
			{ AnalogueOutputParameterId.ChannelGlobalMuteSwitch, typeof(SwitchParameterFactory) }
		};

		protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
		{
			get { return factories; }
		}
    }
}
