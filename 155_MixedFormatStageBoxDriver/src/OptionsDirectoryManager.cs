/*
 * Supplies the factory table for analogue output parameters to the ParameterFactoryLookup base:
 * captions, reset label, meter, overload indicator and a Phantom switch.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class OptionsDirectoryManager
        : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        #region Public Properties

        /// <summary>
        /// Both caption ids map to StringParameterFactory, so a factory type doesn't identify a
        /// single parameter. Keys must stay unique, since a duplicate makes Add throw when the type
        /// is initialized.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> parameterFactories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            {AnalogueOutputParameterId.SlotCaption, typeof(StringParameterFactory)},
            {AnalogueOutputParameterId.ChannelCaption, typeof(StringParameterFactory)},
            {AnalogueOutputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {AnalogueOutputParameterId.Meter, typeof(MeterSlotParameterFactory)},
            {AnalogueOutputParameterId.SignalOverloadIndicator, typeof(SignalOverloadFlagParameterFactory)},
            {AnalogueOutputParameterId.Phantom, typeof(SwitchParameterFactory)}
        };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            get { return parameterFactories; }
        }

        #endregion
    }
}
