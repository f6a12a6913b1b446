/*
 * Supplies the factory type for each analogue input parameter id. Plain string, meter and switch
 * parameters come first, then raw gains, ownership parameters and the gain-compensation parameters
 * for both the mic and line paths. The static table is handed to the base ParameterFactoryLookup
 * through ParameterFactories, and MEF exports the class as a shared ParameterFactoryLookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using Construction = PRIRORA.DanteStageBox.Driver.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// With the shared creation policy a container holds one instance. Since the table is static,
    /// separate instances would still return the same entries.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class ClientService :
        ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// MicGainRaw and InputGainRaw use the plain GainParameterFactory. TargetInputGain and
        /// TargetLineInputGain use CompensatingTrimGainParameterFactory, and their Compensated
        /// counterparts use CompensatedGainParameterFactory. GainCompensation and
        /// LineGainCompensation use the driver's own ResetGainCompensationDeviceParameterFactory
        /// through the Construction alias. The mic and line paths thus form two parallel triples of
        /// entries. CompensatorActive and CompensatedTracked both use the latching flag factory. A
        /// repeated key would make Add throw during static initialization.
        /// </summary>
        static readonly Dictionary<AnalogueInputParameterId, Type> _parameterFactories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.FirmwareDescription, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.DynamicInputName, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.Meter, typeof(MeterSlotParameterFactory) },

            { AnalogueInputParameterId.Phantom48, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { AnalogueInputParameterId.MicGainRaw, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.InputGainRaw, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.InputPad, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.PolarityInvert, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.LowCutFilterBypass, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.LowCutFilterStandardEnable, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.LowCutFilterSteepEnable, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.SignalPresent, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.SignalOverload, typeof(SwitchParameterFactory) },

            { AnalogueInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputParameterId.CompensatedTargetInputGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.TargetInputGain, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.GainCompensation, typeof(Construction.ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.CompensatedTargetLineInputGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.TargetLineInputGain, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.LineGainCompensation, typeof(Construction.ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.CompensatorActive, typeof(LatchingFlagDeviceParameter.Factory) },
            { AnalogueInputParameterId.CompensatedTracked, typeof(LatchingFlagDeviceParameter.Factory) },
        };

        /// <summary>
        /// Returns the static table itself rather than a copy.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories =>
            _parameterFactories;
    }
}
