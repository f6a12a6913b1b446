/*
 * Maps each analogue input parameter id to the factory type that creates its device parameter. The
 * ids cover labels, the meter, overload flags and latches, filter, pad, polarity and mute
 * switches, coarse and fine gains, compensating trims with reset macros, and ownership info. The
 * table is a static dictionary built once, shared by all instances and exposed to the base lookup
 * through ParameterFactories.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class PathServiceEditorSerializer : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Factory types are chosen per id even among similar controls. InputMuteOut uses
        /// IntParameterFactory and PreAmpGainMuteSwitchMuteIn uses
        /// SwitchWithMomentaryParameterFactory, while the other mute and filter ids use
        /// SwitchParameterFactory. IntegratorTrimOut and CompensatingTrimCourseOut use
        /// CompensatingTrimGainParameterFactory, and both reset macros use
        /// ResetGainCompensationDeviceParameterFactory. PreAmpGainCourseCompensated uses
        /// CompensatedGainParameterFactory here, unlike the same-named entry in the compensated
        /// input channel table.
        /// </summary>
        static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.InputStandard, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.AuxInputStandard, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.InputResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputParameterId.PreAmpOutputSlotMeter, typeof(MeterSlotParameterFactory) },
            { AnalogueInputParameterId.PreAmpOverloadSummaryFlag, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputParameterId.PhantomPowerSwitch, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.AnalogueInputModeDeviceParameter, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { AnalogueInputParameterId.InputGainCourse, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.InputGainFine, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.PadSwitch, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.HighPassFilterIn, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.InputMuteOut, typeof(IntParameterFactory) },
            { AnalogueInputParameterId.LowPassFilterIn, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.PolaritySwitch, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.PreAmpGainMuteSwitch, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.PadMuteSwitch, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.PreAmpGainMuteSwitchMuteIn, typeof(SwitchWithMomentaryParameterFactory) },
            { AnalogueInputParameterId.OwnerNameInfo, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputParameterId.PreAmpGainFineStandard, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.IntegratorTrimOut, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.ResetGainCompensationMacro, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.PreAmpGainCourseCompensated, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.CompensatingTrimCourseOut, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.ResetCompensatingTrimCourseMacro, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.PreAmpOverloadFlagLatch, typeof(LatchingFlagDeviceParameter.Factory) },
            { AnalogueInputParameterId.OverloadIndicatorReset, typeof(LatchingFlagDeviceParameter.Factory) }
        };

        /// <summary>
        /// Returns the same shared dictionary on every call. A repeated key in the initializer
        /// above would make the type fail on first use, since the initializer calls Add.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }
    }
}
