/*
 * Supplies the factory type for each analogue output parameter id, through a static table built
 * once and shared by every instance.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// The map holds seven entries: naming, label reset, metering, clip flag, attention and mute.
	/// It has no gain, mode, phantom power or ownership entries.
	/// </summary>
	internal sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
	{
		private static readonly Dictionary<AnalogueOutputParameterId,Type> parameterFactories = new Dictionary<AnalogueOutputParameterId,Type>
		{
			{ AnalogueOutputParameterId.Name, typeof(StringParameterFactory) },
			{ AnalogueOutputParameterId.Label, typeof(StringParameterFactory) },
			{ AnalogueOutputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ AnalogueOutputParameterId.Level, typeof(MeterSlotParameterFactory) },
			{ AnalogueOutputParameterId.SignalClipFlag, typeof(SignalOverloadFlagParameterFactory) },
			{ AnalogueOutputParameterId.Attention, typeof(SwitchParameterFactory) },
			{ AnalogueOutputParameterId.Mute, typeof(SwitchParameterFactory) },
		};

		/// <summary>
		/// Returns the shared static dictionary, not a copy.
		/// </summary>
		protected override Dictionary<AnalogueOutputParameterId,Type> ParameterFactories { get { return parameterFactories; } }
	}
}
