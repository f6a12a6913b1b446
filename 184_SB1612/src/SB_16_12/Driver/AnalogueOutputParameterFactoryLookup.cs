/*
 * Maps the six analogue output parameter ids to the factory types that the base lookup uses to
 * build them. The mapping is held in a static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.SB_16_12.Driver.Construction;

namespace SB_16_12.Driver
{
    internal sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        #region Constructors and destructors

        /// <summary>
        /// Covers name, label, label reset, level meter, clip flag and mute. Output clipping is
        /// mapped to SignalOverloadFlagParameterFactory, the same factory the input lookups use for
        /// LevelClipFlag.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> parameterFactories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            { AnalogueOutputParameterId.Name, typeof(StringParameterFactory)},
            { AnalogueOutputParameterId.Label, typeof(StringParameterFactory)},
            { AnalogueOutputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            { AnalogueOutputParameterId.Level, typeof(MeterSlotParameterFactory)},
            { AnalogueOutputParameterId.SignalClipFlag, typeof(SignalOverloadFlagParameterFactory)},
            { AnalogueOutputParameterId.Mute, typeof(SwitchParameterFactory)},
        };
        /// <summary>
        /// Hands the shared table to the base class; adding an output parameter means adding its
        /// entry above.
        /// </summary>
        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
