/*
 * Maps each compensated audio input channel parameter id to the factory type that creates its
 * device parameter. The ids cover labels, meters, overload flags, switches, gains and ownership
 * state. The table is a static dictionary shared by all instances and exposed to the base lookup
 * through ParameterFactories. Several ids share one factory type, so the type alone does not
 * identify a parameter.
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
    sealed class ConnectionStreamEditorSerializer : ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        /// <summary>
        /// Built once at type initialization, and a repeated key here would throw on first use
        /// because the initializer calls Add. Each id's factory is chosen on its own.
        /// PreAmpGainFineStandard and PreAmpGainFineCompensated use
        /// CompensatedGainParameterFactory, while PreAmpGainFine and the three course gain ids use
        /// GainParameterFactory.
        /// </summary>
        static readonly Dictionary<CompensatedAudioInputChannelParameterId, Type> factories = new Dictionary<CompensatedAudioInputChannelParameterId, Type>
		{
			{ CompensatedAudioInputChannelParameterId.PreAmpGainStandard, typeof(StringParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.AuxInputStandard, typeof(StringParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpGainResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpOutputSlotMeter, typeof(MeterSlotParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpOverloadSummaryFlag, typeof(SignalOverloadFlagParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PhantomPowerSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.AnalogueInputModeDeviceParameter, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpGainCourse, typeof(GainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpGainFine, typeof(GainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PadSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.HighPassFilterSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.LowPassFilterSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PolaritySwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PadMuteSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpGainMuteSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.OwnerNameInfo, typeof(OwnerNameDeviceParameter.Factory) },
			{ CompensatedAudioInputChannelParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpGainFineStandard, typeof(CompensatedGainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpGainCourseStandard, typeof(GainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpGainFineCompensated, typeof(CompensatedGainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpGainCourseCompensated, typeof(GainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PreAmpOverloadFlagLatch, typeof(LatchingFlagDeviceParameter.Factory) }
		};

		/// <summary>
		/// Returns the same shared instance on every call, so any change made through it is seen by
		/// all instances.
		/// </summary>
		protected override Dictionary<CompensatedAudioInputChannelParameterId, Type> ParameterFactories
		{
			get { return factories; }
		}
    }
}
