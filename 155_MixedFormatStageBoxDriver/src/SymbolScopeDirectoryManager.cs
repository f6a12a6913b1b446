/*
 * Supplies the factory table for digital input parameters to the ParameterFactoryLookup base:
 * captions, reset label, meter, overload indicator, an Input switch, and the owner and ownership
 * state entries.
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
	sealed internal class SymbolScopeDirectoryManager : ParameterFactoryLookup<DigitalInputParameterId>
    {
        #region Public Properties

        /// <summary>
        /// There are eight entries and, unlike the analogue input tables, no latching indicator.
        /// The trailing comma after the last entry is allowed by C# collection initializers.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> parameterFactories = new Dictionary<DigitalInputParameterId, Type>
        {
            {DigitalInputParameterId.SlotCaption, typeof(StringParameterFactory)},
            {DigitalInputParameterId.ChannelCaption, typeof(StringParameterFactory)},
            {DigitalInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {DigitalInputParameterId.Meter, typeof(MeterSlotParameterFactory)},
            {DigitalInputParameterId.SignalOverloadIndicator, typeof(SignalOverloadFlagParameterFactory)},
            {DigitalInputParameterId.Input, typeof(SwitchParameterFactory)},
            {DigitalInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {DigitalInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
        };

		protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
        {
			get { return parameterFactories; }
		}

        #endregion
    }
}
