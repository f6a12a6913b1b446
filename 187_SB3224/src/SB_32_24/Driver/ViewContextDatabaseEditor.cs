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
    internal sealed class ViewContextDatabaseEditor : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        #region ViewContextDatabaseEditor() ...
        public ViewContextDatabaseEditor()
        {
        }
        #endregion


        #region protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories { get; }
        /// <summary>
        /// Returns the one static table shared by every instance, so callers must treat it as
        /// read-only; a change made through it would be seen by all lookups of this card type.
        /// </summary>
        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories { get { return outputID; } }
        #endregion
        #region private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> outputID ...
        /// <summary>
        /// Each parameter id maps to the factory type that builds its control. A Dictionary
        /// initializer throws at type initialization on a duplicate key, so each id may appear only
        /// once. Both label ids share the string factory, and all four Level and Gain ids for the
        /// two pad settings use the plain gain factory. Only the two CompensatedGain ids use the
        /// compensated factory, so moving an id between these changes how its gain is built.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> outputID = new Dictionary<CompensatedAnalogueInputParameterId, Type>()
        {
            {CompensatedAnalogueInputParameterId.SecondaryLabel, typeof(StringParameterFactory)},
            {CompensatedAnalogueInputParameterId.PrimaryLabel, typeof(StringParameterFactory)},
            {CompensatedAnalogueInputParameterId.ResetPrimaryAndSecondaryLabels, typeof( ResetLabelMacroDeviceParameter.Factory)},
            {CompensatedAnalogueInputParameterId.MeterSlot,  typeof( MeterSlotParameterFactory)},
            {CompensatedAnalogueInputParameterId.SignalOverloadFlag,  typeof( SignalOverloadFlagParameterFactory)},
            {CompensatedAnalogueInputParameterId.Mute,  typeof( SwitchParameterFactory)},
            {CompensatedAnalogueInputParameterId.AnalogueInputMode,  typeof( AnalogueInputModeDeviceParameter.ParameterFactory)},
            {CompensatedAnalogueInputParameterId.Level_UnitPad_0,  typeof(GainParameterFactory)},
            {CompensatedAnalogueInputParameterId.Level_PadPlus4dBu_0,  typeof(GainParameterFactory)},
            {CompensatedAnalogueInputParameterId.PhantomPower_48V,  typeof(SwitchParameterFactory)},
            {CompensatedAnalogueInputParameterId.TrimDirection,  typeof(SwitchParameterFactory)},
            {CompensatedAnalogueInputParameterId.Polarity,  typeof(SwitchParameterFactory)},
            {CompensatedAnalogueInputParameterId.Owner,  typeof(OwnerNameDeviceParameter.Factory)},
            {CompensatedAnalogueInputParameterId.Ownership,  typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {CompensatedAnalogueInputParameterId.CompensatedGain_UnitPad_0,  typeof(CompensatedGainParameterFactory)},
            {CompensatedAnalogueInputParameterId.Gain_UnitPad_0,  typeof(GainParameterFactory)},
            {CompensatedAnalogueInputParameterId.CompensatedGain_PadPlus4dBu_0,  typeof(CompensatedGainParameterFactory)},
            {CompensatedAnalogueInputParameterId.Gain_PadPlus4dBu_0,  typeof(GainParameterFactory)},
            {CompensatedAnalogueInputParameterId.LatchingClip,  typeof( LatchingFlagDeviceParameter.Factory)},
        };
        #endregion
    }
}
