/*
 * Maps each analogue input parameter id to its factory type for the ParameterFactoryLookup base.
 * Name, label, reset label macro, level, overload and muting match the output tables. Owner, local
 * ownership state and muting latching entries are added, so a plain analogue input carries
 * ownership and latching parameters but no gain.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class MenuItemStackGroupAttribute : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Nine entries; the mic and line gain input tables start from the same ids and add their
        /// own.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> Factories = new Dictionary<AnalogueInputParameterId, Type>
        {
            {AnalogueInputParameterId.InputName, typeof(StringParameterFactory)},
            {AnalogueInputParameterId.InputLabel, typeof(StringParameterFactory)},
            {AnalogueInputParameterId.InputResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {AnalogueInputParameterId.Level, typeof(MeterSlotParameterFactory)},
            {AnalogueInputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory)},
            {AnalogueInputParameterId.Muting, typeof(SwitchParameterFactory)},
            {AnalogueInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {AnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {AnalogueInputParameterId.MutingLatching, typeof(LatchingFlagDeviceParameter.Factory)}
        };

        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
