/*
 * Maps each compensated analogue input parameter id to the factory type that the
 * ParameterFactoryLookup base class uses for that parameter, by overriding ParameterFactories with
 * one static table. The table holds 19 entries, and several ids share a factory type: Input, Copy,
 * Paste and Phase use SwitchParameterFactory, the four plain gain ids use GainParameterFactory,
 * and both compensated gain ids use CompensatedGainParameterFactory. The table is built once, when
 * the type is first used, and is shared by every instance. A duplicate key in the initializer
 * makes Dictionary.Add throw, so the type would fail to initialize and the lookup would become
 * unusable.
 */
using System;
using System.Collections.Generic;

using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice.Control;

namespace SB_32_24.Driver
{

    /// <summary>
    /// Lookup class for device parameters.
    /// </summary>
    /// <seealso cref="ParameterFactoryLookup{ModuleParameterId}"/>
    internal sealed class ConnectionStreamMethodTree : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        /// <summary>
        /// Gets the lookup collection of parameter factories.
        /// </summary>
        /// <value>The parameter factories.</value>
        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories
        {
            // Each call returns the same static dictionary instance rather than a copy, because
            // readonly covers only the field and not the dictionary's contents. Any entry added or
            // removed through this property therefore changes the lookup for all instances.
            get { return factories; }
        }

        /// <summary>
        /// Dictionary-based collection of parameter id/type pairs representing
        /// device parameters and their associated factory classes.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> factories =
            new Dictionary<CompensatedAnalogueInputParameterId, Type>
        {
            { CompensatedAnalogueInputParameterId.SignalName, typeof(StringParameterFactory) },
            { CompensatedAnalogueInputParameterId.SpeakerAndMicName, typeof(StringParameterFactory) },
            { CompensatedAnalogueInputParameterId.ResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { CompensatedAnalogueInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
            { CompensatedAnalogueInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
            { CompensatedAnalogueInputParameterId.Input, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.AnalogueIntputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { CompensatedAnalogueInputParameterId.Gain, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.GainADA32, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.Copy, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.Paste, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.Phase, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedAnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedAnalogueInputParameterId.CompensatedGain48, typeof(CompensatedGainParameterFactory) },
            { CompensatedAnalogueInputParameterId.Gain48, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.CompensatedGain32, typeof(CompensatedGainParameterFactory) },
            { CompensatedAnalogueInputParameterId.Gain32, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.Latching, typeof(LatchingFlagDeviceParameter.Factory) }
        };

    }

}
