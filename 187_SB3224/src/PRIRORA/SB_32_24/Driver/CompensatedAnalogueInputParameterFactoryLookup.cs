/*
 * Declares the factory types for analogue inputs keyed by CompensatedAnalogueInputParameterId and
 * exports them to MEF as a shared ParameterFactoryLookup. The generic base reads the static table
 * through the ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CompensatedAnalogueInputParameterFactoryLookup : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        /// <summary>
        /// The entries follow the AnalogueInputParameterId table, with these differences. There is
        /// no Name, Trim or Soloed entry, and neither preamp has a reset-compensation entry. The
        /// Line and Mic compensation digital gains use the plain GainParameterFactory rather than
        /// CompensatingTrimGainParameterFactory. Trim appears instead in the compensated
        /// device-level table. Nothing in the code ties the two input tables together, so a change
        /// to one needs checking against the other.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> parameterFactories = new Dictionary<CompensatedAnalogueInputParameterId, Type>
        {
            { CompensatedAnalogueInputParameterId.Label, typeof(StringParameterFactory) },
            { CompensatedAnalogueInputParameterId.MeterBridge, typeof(MeterSlotParameterFactory) },
            { CompensatedAnalogueInputParameterId.InputOvercurrent, typeof(SignalOverloadFlagParameterFactory) },
            { CompensatedAnalogueInputParameterId.Phantom48V, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { CompensatedAnalogueInputParameterId.AnalogGain, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.DigitalGain, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.HPFInvert, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.InputSwitch, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.ResetOwnershipAndCue, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.Ownership_Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedAnalogueInputParameterId.Ownership_LocalState, typeof(LocalOwnershipStateDeviceParameter.Factory) },

            { CompensatedAnalogueInputParameterId.Preamp_Line_CompensatedTotalGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAnalogueInputParameterId.Preamp_Line_CompensationDigitalGain, typeof(GainParameterFactory) },

            { CompensatedAnalogueInputParameterId.Preamp_Mic_CompensatedTotalGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAnalogueInputParameterId.Preamp_Mic_CompensationDigitalGain, typeof(GainParameterFactory) },

            { CompensatedAnalogueInputParameterId.Cued, typeof(LatchingFlagDeviceParameter.Factory) },
        };

        /// <summary>
        /// Returns the shared static dictionary, so every instance exposes the same table.
        /// </summary>
        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
