/*
 * Gives each parameter id of a gain-compensated analogue input its factory type from one static
 * map, which the ParameterFactories override returns unchanged to every instance. It has nineteen
 * entries. Compared with the plain analogue input map, it lacks the display gain mode, both reset
 * gain compensation entries and analogue enable. It also builds the compensating trim gain with
 * the compensated gain factory, and builds input reference power and compensating target gain with
 * the plain gain factory.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;

    using TempestDante.IODevice.Construction;
    using TempestDante.IODevice.Control;
    using TempestDante.IODevice.Ownership.Control;

    /// <summary>
    /// Maps each parameter of the SB_16_12 device's gain-compensated analogue inputs
    /// to the factory that builds it.
    /// </summary>
    internal sealed class MemoryLayoutMethodTree : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        /// <summary>
        /// Gain-like ids split between two factories. GainParameterFactory builds correction gain,
        /// trim, input reference power and target gain, while CompensatedGainParameterFactory
        /// builds compensated gain and compensating trim gain. The plain on/off settings all use
        /// SwitchParameterFactory. Keys must be unique, because the initializer calls Add and a
        /// repeated key throws at type initialization.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactoryMap 
            = new Dictionary<CompensatedAnalogueInputParameterId, Type>
                             {
                                { CompensatedAnalogueInputParameterId.PortName, typeof(StringParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.ChatNickName, typeof(StringParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.ResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory)}, 
                                { CompensatedAnalogueInputParameterId.Meter, typeof(MeterSlotParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.PhantomPower, typeof(SwitchParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.AnalogueCorrectionGain, typeof(GainParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.Trim, typeof(GainParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.Pad, typeof(SwitchParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.FilteringSkin, typeof(SwitchParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.Polarity, typeof(SwitchParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)}, 
                                { CompensatedAnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}, 
                                { CompensatedAnalogueInputParameterId.CompensatedGain, typeof(CompensatedGainParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.InputReferencePower, typeof(GainParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.CompensatingTrimGain, typeof(CompensatedGainParameterFactory)}, 
                                { CompensatedAnalogueInputParameterId.CompensatingTargetGain, typeof(GainParameterFactory)},
                                { CompensatedAnalogueInputParameterId.SampleRateConvert, typeof(LatchingFlagDeviceParameter.Factory)},
                                };

        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories
        {
            // Returns the shared map rather than a copy, so callers must leave it unchanged.
            get { return ParameterFactoryMap; }
        }
    }
}
