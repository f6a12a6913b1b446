/*
 * Declares which factory type builds each analogue input parameter, keyed by
 * AnalogueInputParameterId. The table is static and is filled once at type initialization. Every
 * instance hands that table to the generic ParameterFactoryLookup base through the
 * ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24.Driver.Construction;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver

{
    /// <summary>
    /// MEF exports the class under the non-generic ParameterFactoryLookup contract, and the Shared
    /// policy gives one instance per container. It sits alongside the other exported lookups in
    /// this namespace, one for each parameter id enum.
    /// </summary>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// The collection initializer calls Dictionary.Add, which throws on a duplicate key, so a
        /// repeated id would make type initialization fail. Several ids share one factory type:
        /// Name and Label both use StringParameterFactory, and AnalogGain and DigitalGain both use
        /// GainParameterFactory. The id decides which parameter is built and the type decides how.
        /// The Line and Mic preamp groups each map total gain, compensation digital gain and reset
        /// to the same three factories.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.Name, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.Label, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.MeterBridge, typeof(MeterSlotParameterFactory) },
            { AnalogueInputParameterId.InputOvercurrent, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputParameterId.Phantom48V, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { AnalogueInputParameterId.AnalogGain, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.DigitalGain, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.HPFInvert, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.InputSwitch, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.Trim, typeof(IntParameterFactory) },
            { AnalogueInputParameterId.ResetOwnershipAndCue, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.Ownership_Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputParameterId.Ownership_LocalState, typeof(LocalOwnershipStateDeviceParameter.Factory) },

            { AnalogueInputParameterId.Preamp_Line_CompensatedTotalGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.Preamp_Line_CompensationDigitalGain, typeof(CompensatingTrimGainParameterFactory) },            
            { AnalogueInputParameterId.Preamp_Line_ResetCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },

            { AnalogueInputParameterId.Preamp_Mic_CompensatedTotalGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.Preamp_Mic_CompensationDigitalGain, typeof(CompensatingTrimGainParameterFactory) },            
            { AnalogueInputParameterId.Preamp_Mic_ResetCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },

            { AnalogueInputParameterId.Soloed, typeof(LatchingFlagDeviceParameter.Factory) },
            { AnalogueInputParameterId.Cued, typeof(LatchingFlagDeviceParameter.Factory) },
        };

        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
