using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver.Construction;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Factory table for compensated analogue inputs. The pad ids use the compensated gain factory,
    /// while gain and trim use the plain gain factory.
    /// </summary>
    internal sealed class CompensatedAnalogueInputParameterFactoryLookup : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        #region Constructors and destructors
        /// <summary>
        /// Static and shared. A repeated key makes type initialisation fail.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> parameterFactories = new Dictionary<CompensatedAnalogueInputParameterId, Type>
        {
            { CompensatedAnalogueInputParameterId.Id, typeof(StringParameterFactory)},
            { CompensatedAnalogueInputParameterId.Label, typeof(StringParameterFactory)},
            { CompensatedAnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            { CompensatedAnalogueInputParameterId.Level, typeof(MeterSlotParameterFactory)},
            { CompensatedAnalogueInputParameterId.OverloadFlag, typeof(SignalOverloadFlagParameterFactory)},
            { CompensatedAnalogueInputParameterId.OverloadFlagReset, typeof(SwitchParameterFactory)},
            { CompensatedAnalogueInputParameterId.AnalogueMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)},
            { CompensatedAnalogueInputParameterId.SignalInputStep, typeof(GainParameterFactory)},
            { CompensatedAnalogueInputParameterId.TrimStep, typeof(GainParameterFactory)},
            { CompensatedAnalogueInputParameterId.PhaseInvert, typeof(SwitchParameterFactory)},
            { CompensatedAnalogueInputParameterId.Delay, typeof(SwitchParameterFactory)},
            { CompensatedAnalogueInputParameterId.Gain48V, typeof(SwitchParameterFactory)},
            { CompensatedAnalogueInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            { CompensatedAnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            { CompensatedAnalogueInputParameterId.Pad, typeof(CompensatedGainParameterFactory)},
            { CompensatedAnalogueInputParameterId.Gain, typeof(GainParameterFactory)},
            { CompensatedAnalogueInputParameterId.TrimmedPad, typeof(CompensatedGainParameterFactory)},
            { CompensatedAnalogueInputParameterId.Trim, typeof(GainParameterFactory)},
            { CompensatedAnalogueInputParameterId.Mute, typeof(LatchingFlagDeviceParameter.Factory)},
        };

        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
