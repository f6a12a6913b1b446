/*
 * Supplies the factory table for analogue inputs with mic to the ParameterFactoryLookup base. It
 * is the widest of the input tables. Besides captions, reset label, meter, overload, phantom, gain
 * and the owner, ownership state and latching entries, it adds Source, AutoGain, LineInput and
 * DelayEnableRequest.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class SelectionFactoryDirectoryManager : ParameterFactoryLookup<AnalogueInputWithMicParameterId>
    {
        #region Public Properties

        /// <summary>
        /// Phantom, AutoGain and LineInput all map to SwitchParameterFactory, Source to
        /// AnalogueInputModeDeviceParameter.ParameterFactory and DelayEnableRequest to
        /// IntParameterFactory, so several ids share one factory type. There are fourteen keys, and
        /// each must be unique, since a duplicate makes the initializer's Add throw at type
        /// initialization.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithMicParameterId, Type> parameterFactories = new Dictionary<AnalogueInputWithMicParameterId, Type>
        {
            {AnalogueInputWithMicParameterId.SlotCaption, typeof(StringParameterFactory)},
            {AnalogueInputWithMicParameterId.ChannelCaption, typeof(StringParameterFactory)},
            {AnalogueInputWithMicParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {AnalogueInputWithMicParameterId.Meter, typeof(MeterSlotParameterFactory)},
            {AnalogueInputWithMicParameterId.SignalOverloadIndicator, typeof(SignalOverloadFlagParameterFactory)},
            {AnalogueInputWithMicParameterId.Phantom, typeof(SwitchParameterFactory)},
            {AnalogueInputWithMicParameterId.Source, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)},
            {AnalogueInputWithMicParameterId.Gain, typeof(GainParameterFactory)},
            {AnalogueInputWithMicParameterId.AutoGain, typeof(SwitchParameterFactory)},
            {AnalogueInputWithMicParameterId.LineInput, typeof(SwitchParameterFactory)},
            {AnalogueInputWithMicParameterId.DelayEnableRequest, typeof(IntParameterFactory)},
            {AnalogueInputWithMicParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {AnalogueInputWithMicParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {AnalogueInputWithMicParameterId.LatchingIndicator, typeof(LatchingFlagDeviceParameter.Factory)}
        };

        protected override Dictionary<AnalogueInputWithMicParameterId, Type> ParameterFactories
        {
            get 
            { 
                return parameterFactories; 
            }
        }

        #endregion
    }
}
