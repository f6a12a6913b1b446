/*
 * Maps each parameter id of a compensated analogue input channel to the Type of factory that
 * builds it. The nineteen-entry table is a static dictionary shared by every instance and returned
 * unchanged from the ParameterFactories override. Besides the naming, metering, mute and ownership
 * entries also found in the digital input lookup, it covers input mode, separate mic and line
 * gain, phantom power, pad, attention and the compensation settings.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.SB_32_24;





namespace SB_32_24.Driver
{
    /// <summary>
    ///     The CompensatedAnalogue Input card slot parameter key lookup. This returns the Type of
    ///     the parameter Factory using a card version number and parameter function id.
    /// </summary>
    internal sealed class CompensatedAnalogueInputParameterFactoryLookup : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        #region CompensatedAnalogueInputParameterFactoryLookup() ...
        public CompensatedAnalogueInputParameterFactoryLookup()
        {
        }
        #endregion


        #region protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories { get; }
        /// <summary>
        /// Hands back the shared static table; the runtime initializes that field before its first
        /// read, so declaring the field after this property is harmless.
        /// </summary>
        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories { get { return outputID; } }
        #endregion
        #region private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> outputID ...
        /// <summary>
        /// Mic and line each get three entries: a gain and a compensating trim, both built by
        /// GainParameterFactory, and a compensation point built by CompensatedGainParameterFactory.
        /// The two clip flags use different factories: LevelClipFlag uses
        /// SignalOverloadFlagParameterFactory, while CompensatedSignalClipFlag uses
        /// LatchingFlagDeviceParameter.Factory. Mute, PhantomPower, Pad and Attention all use
        /// SwitchParameterFactory. A repeated key would make Dictionary.Add throw while the type
        /// initializes.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> outputID = new Dictionary<CompensatedAnalogueInputParameterId, Type>()
        {
            {CompensatedAnalogueInputParameterId.Name, typeof(StringParameterFactory)},
            {CompensatedAnalogueInputParameterId.Label, typeof(StringParameterFactory)},
            {CompensatedAnalogueInputParameterId.ResetLabel, typeof( ResetLabelMacroDeviceParameter.Factory)},
            {CompensatedAnalogueInputParameterId.Level,  typeof( MeterSlotParameterFactory)},
            {CompensatedAnalogueInputParameterId.LevelClipFlag,  typeof( SignalOverloadFlagParameterFactory)},
            {CompensatedAnalogueInputParameterId.Mute,  typeof( SwitchParameterFactory)},
            {CompensatedAnalogueInputParameterId.Mode,  typeof( AnalogueInputModeDeviceParameter.ParameterFactory)},
            {CompensatedAnalogueInputParameterId.MicGain,  typeof(GainParameterFactory)},
            {CompensatedAnalogueInputParameterId.LineGain,  typeof(GainParameterFactory)},
            {CompensatedAnalogueInputParameterId.PhantomPower,  typeof(SwitchParameterFactory)},
            {CompensatedAnalogueInputParameterId.Pad,  typeof(SwitchParameterFactory)},
            {CompensatedAnalogueInputParameterId.Attention,  typeof(SwitchParameterFactory)},
            {CompensatedAnalogueInputParameterId.OwnerName,  typeof(OwnerNameDeviceParameter.Factory)},
            {CompensatedAnalogueInputParameterId.LocalOwnership,  typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {CompensatedAnalogueInputParameterId.MicGainCompensationPoint,  typeof(CompensatedGainParameterFactory)},
            {CompensatedAnalogueInputParameterId.MicGainCompensatingTrim,  typeof(GainParameterFactory)},
            {CompensatedAnalogueInputParameterId.LineGainCompensationPoint,  typeof(CompensatedGainParameterFactory)},
            {CompensatedAnalogueInputParameterId.LineGainCompensatingTrim,  typeof(GainParameterFactory)},
            {CompensatedAnalogueInputParameterId.CompensatedSignalClipFlag,  typeof( LatchingFlagDeviceParameter.Factory)},
        };
        #endregion
    }
}
