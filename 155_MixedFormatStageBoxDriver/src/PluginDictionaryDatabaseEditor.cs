/*
 * Maps plain analogue input parameter ids to factory types through the static dictionary returned
 * by ParameterFactories for the inherited ParameterFactoryLookup.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class PluginDictionaryDatabaseEditor : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// This enum names its entries ChannelName and Trim where the sibling tables use Name and
        /// TrimSwitch, but the factories match those tables. Owner, LocalOwnershipState and Latch
        /// add the ownership-related entries, and the table is shared by all instances.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.Label, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.ChannelName, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.ChannelNameResetMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
            { AnalogueInputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputParameterId.Trim, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputParameterId.Latch, typeof(LatchingFlagDeviceParameter.Factory) }
        };
    }
}
