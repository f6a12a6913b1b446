/*
 * Supplies the parameter id to factory type table for analogue inputs to the
 * ParameterFactoryLookup base. It holds the caption, reset label, meter, overload and phantom
 * entries that the other analogue tables here also have. It adds owner, ownership state and
 * latching indicator entries on top of those.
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
    sealed internal class AspectSiteDirectoryManager : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        #region Public Properties

        /// <summary>
        /// The field is static and read only, so all instances share this one dictionary. The
        /// reference can't be reassigned, but the getter hands out this same instance rather than a
        /// copy, so an entry added through it would show for every instance.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories = new Dictionary<AnalogueInputParameterId, Type>
        {
            {AnalogueInputParameterId.SlotCaption, typeof(StringParameterFactory)},
            {AnalogueInputParameterId.ChannelCaption, typeof(StringParameterFactory)},
            {AnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {AnalogueInputParameterId.Meter, typeof(MeterSlotParameterFactory)},
            {AnalogueInputParameterId.SignalOverloadIndicator, typeof(SignalOverloadFlagParameterFactory)},
            {AnalogueInputParameterId.Phantom, typeof(SwitchParameterFactory)},
            {AnalogueInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {AnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {AnalogueInputParameterId.LatchingIndicator, typeof(LatchingFlagDeviceParameter.Factory)}
        };

        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get { return parameterFactories; }
        }
        #endregion
    }
}
