/*
 * Maps each analogue input parameter id listed here to the type of factory that builds that
 * parameter, and hands the map to the generic ParameterFactoryLookup base through an override.
 * Export publishes the class to MEF under the non-generic ParameterFactoryLookup contract.
 * CreationPolicy.Shared makes the container reuse one instance. The table sits in a static
 * readonly field, so every instance returns the same dictionary object, and a change made through
 * it would be seen by every caller.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control.AnalogueInputModeDeviceParameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter;

namespace PRIRORA.DanteStageBox.Driver
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Holds Type objects, not factory instances, so this table constructs nothing itself. Many
        /// ids share a factory type. Name and CustomLabel both use StringParameterFactory, and Gain
        /// and TrimFrontPanel both use GainParameterFactory. Each compensated, uncompensated and
        /// reset entry for trim and pad-on uses the same factory as its counterpart. The ownership
        /// factories are fully qualified because both imported ownership namespaces contain a type
        /// named Factory, so a bare name would be ambiguous. A repeated key makes the initializer's
        /// Add throw, which fails type initialization on first use.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, System.Type> parameterFactories
            = new Dictionary<AnalogueInputParameterId, System.Type>
            {
                {AnalogueInputParameterId.Name, typeof(StringParameterFactory)},
                {AnalogueInputParameterId.CustomLabel, typeof(StringParameterFactory)},
                {AnalogueInputParameterId.Meter, typeof(MeterSlotParameterFactory)},
                {AnalogueInputParameterId.OverloadFlag, typeof(SignalOverloadFlagParameterFactory)},
                {AnalogueInputParameterId.Mute, typeof(SwitchParameterFactory)},
                {AnalogueInputParameterId.Mode, typeof(PRIRORA.TempestDante.IODevice.Control.AnalogueInputModeDeviceParameter.ParameterFactory)},
                {AnalogueInputParameterId.Gain, typeof(GainParameterFactory)},
                {AnalogueInputParameterId.TrimFrontPanel, typeof(GainParameterFactory)},
                {AnalogueInputParameterId.Phase, typeof(SwitchParameterFactory)},
                {AnalogueInputParameterId.HighPass, typeof(SwitchParameterFactory)},
                {
                    AnalogueInputParameterId.PadOn,
                    typeof(SwitchParameterFactory)
                },
                {AnalogueInputParameterId.PhantomOn, typeof(SwitchParameterFactory)},
                {AnalogueInputParameterId.LockFrontPanel, typeof(SwitchParameterFactory)},
                {AnalogueInputParameterId.LockRemote, typeof(SwitchParameterFactory)},
                {
                    AnalogueInputParameterId.OwnerName,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory)
                },
                {
                    AnalogueInputParameterId.LocalOwnershipState,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory)
                },
                {
                    AnalogueInputParameterId.CompensatedTrimGain,
                    typeof(CompensatedGainParameterFactory)
                },
                {
                    AnalogueInputParameterId.UncompensatedTrimGain,
                    typeof(CompensatingTrimGainParameterFactory)
                },
                {
                    AnalogueInputParameterId.ResetCompensatedTrimGain,
                    typeof(ResetGainCompensationDeviceParameterFactory)
                },
                {
                    AnalogueInputParameterId.CompensatedPadOnGain,
                    typeof(CompensatedGainParameterFactory)
                },
                {
                    AnalogueInputParameterId.UncompensatedPadOnGain,
                    typeof(CompensatingTrimGainParameterFactory)
                },
                {
                    AnalogueInputParameterId.ResetCompensatedPadOnGain,
                    typeof(ResetGainCompensationDeviceParameterFactory)
                },
                {
                    AnalogueInputParameterId.ResetSwitch,
                    typeof(PRIRORA.TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory)
                },
                {
                    AnalogueInputParameterId.LevelPadSwitch,
                    typeof(PRIRORA.TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory)
                }
            };

        /// <summary>
        /// Returns the shared static dictionary itself rather than a copy; an id with no entry
        /// above has no factory in this lookup.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, System.Type> ParameterFactories
        {
            get { return parameterFactories; }
        }
    }
}
