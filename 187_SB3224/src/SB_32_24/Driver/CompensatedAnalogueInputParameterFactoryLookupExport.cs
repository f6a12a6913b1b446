/*
 * Tells the MEF-composed parameter framework which factory type creates the device parameter for
 * each CompensatedAnalogueInputParameterId, covering the label, meter, overload, input mode, gain,
 * switch and ownership ids. It is exported as the non-generic ParameterFactoryLookup with shared
 * creation, so a container hands out one instance. The table behind it is a single static
 * dictionary, exposed to the generic base through ParameterFactories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
    /// <remarks>
    /// This class maps CompensatedAnalogueInputParameterId enumeration values to the equivalent DeviceParameter types.
    /// Because it's MEF managed, we can export it and it will be imported into our <see cref="CompensatedAnalogueInputs"/> type with
    /// the correct mapping of ID values to DeviceParameter factories.
    /// </remarks>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CompensatedAnalogueInputParameterFactoryLookupExport : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        /// <summary>
        /// Several ids share one factory type. Every gain id (mic and line, plus their attenuators
        /// and trims) uses GainParameterFactory, and the overload-on, delete-enabled, phantom power
        /// and pad ids use SwitchParameterFactory, so only the id tells those parameters apart. The
        /// latched overload flag uses its own latching factory, separate from the plain overload
        /// switch. The initializer calls Add for each entry, so a repeated key would throw when the
        /// type is first initialized.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> factories =
            new Dictionary<CompensatedAnalogueInputParameterId, Type>
            {
                {CompensatedAnalogueInputParameterId.AtomicLabel, typeof(StringParameterFactory)},
                {CompensatedAnalogueInputParameterId.StatsHub, typeof(MeterSlotParameterFactory)},
                {CompensatedAnalogueInputParameterId.SignalOverloadOn, typeof(SwitchParameterFactory)},
                {CompensatedAnalogueInputParameterId.AudioInputMode, 
                    typeof(PRIRORA.TempestDante.IODevice.Control.AnalogueInputModeDeviceParameter.ParameterFactory)},
                {CompensatedAnalogueInputParameterId.MicGain, typeof(GainParameterFactory)},
                {CompensatedAnalogueInputParameterId.LineGain, typeof(GainParameterFactory)},
                {CompensatedAnalogueInputParameterId.ButtonDeleteEnabled, typeof(SwitchParameterFactory)},
                {CompensatedAnalogueInputParameterId.PhantomPower, typeof(SwitchParameterFactory)},
                {CompensatedAnalogueInputParameterId.PadEnabled, typeof(SwitchParameterFactory)},
                {CompensatedAnalogueInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
                {CompensatedAnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
                {
                    CompensatedAnalogueInputParameterId.MicGainAttenuator,
                    typeof(GainParameterFactory)
                },
                {
                    CompensatedAnalogueInputParameterId.LineGainAttenuator,
                    typeof(GainParameterFactory)
                },
                {
                    CompensatedAnalogueInputParameterId.MicGainTrim,
                    typeof(GainParameterFactory)
                },
                {
                    CompensatedAnalogueInputParameterId.LineGainTrim,
                    typeof(GainParameterFactory)
                },
                {CompensatedAnalogueInputParameterId.SignalOverloadLatched, typeof(LatchingFlagDeviceParameter.Factory) }
            };

        /// <summary>
        /// Returns the static table itself rather than a copy, so every instance and caller sees
        /// the same entries.
        /// </summary>
        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories => factories;
    }
}
