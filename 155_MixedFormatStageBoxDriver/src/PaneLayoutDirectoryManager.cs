/*
 * Supplies the factory table for analogue inputs with line gain to the ParameterFactoryLookup
 * base. It holds the same entries as the plain analogue input table plus Gain, which is built by
 * GainParameterFactory.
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
    sealed internal class PaneLayoutDirectoryManager : ParameterFactoryLookup<AnalogueInputWithLineGainParameterId>
    {
        #region Public Properties

        /// <summary>
        /// There are ten entries. Phantom uses the generic SwitchParameterFactory while Gain has
        /// its own factory type. All instances share this static dictionary, and the getter returns
        /// this same instance rather than a copy.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithLineGainParameterId, Type> parameterFactories = new Dictionary<AnalogueInputWithLineGainParameterId, Type>
        {
            {AnalogueInputWithLineGainParameterId.SlotCaption, typeof(StringParameterFactory)},
            {AnalogueInputWithLineGainParameterId.ChannelCaption, typeof(StringParameterFactory)},
            {AnalogueInputWithLineGainParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {AnalogueInputWithLineGainParameterId.Meter, typeof(MeterSlotParameterFactory)},
            {AnalogueInputWithLineGainParameterId.SignalOverloadIndicator, typeof(SignalOverloadFlagParameterFactory)},
            {AnalogueInputWithLineGainParameterId.Phantom, typeof(SwitchParameterFactory)},
            {AnalogueInputWithLineGainParameterId.Gain, typeof(GainParameterFactory)},
            {AnalogueInputWithLineGainParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {AnalogueInputWithLineGainParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {AnalogueInputWithLineGainParameterId.LatchingIndicator, typeof(LatchingFlagDeviceParameter.Factory)}
        };

        protected override Dictionary<AnalogueInputWithLineGainParameterId, Type> ParameterFactories
        {
            get { return parameterFactories; }
        }

        #endregion
    }
}
