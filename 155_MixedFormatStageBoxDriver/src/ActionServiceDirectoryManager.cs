/*
 * Maps each digital output parameter id to a factory type and hands the table to the
 * ParameterFactoryLookup base through the ParameterFactories override. The table is static, so
 * every instance shares one dictionary built once when the type is first used.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class ActionServiceDirectoryManager : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        #region Public Properties

        /// <summary>
        /// Both caption ids share StringParameterFactory. A duplicate key here would make the
        /// collection initializer's Add throw during type initialization.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> parameterFactories = new Dictionary<DigitalOutputParameterId, Type>
        {
            {DigitalOutputParameterId.SlotCaption, typeof(StringParameterFactory)},
            {DigitalOutputParameterId.ChannelCaption, typeof(StringParameterFactory)},
            {DigitalOutputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {DigitalOutputParameterId.Meter, typeof(MeterSlotParameterFactory)},
            {DigitalOutputParameterId.SignalOverloadIndicator, typeof(SignalOverloadFlagParameterFactory)},
            {DigitalOutputParameterId.Output, typeof(SwitchParameterFactory)}
        };

        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
        {
            get { return parameterFactories; }
        }

        #endregion
    }
}
