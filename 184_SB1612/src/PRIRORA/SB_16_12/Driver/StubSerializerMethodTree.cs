/*
 * Gives each plain analogue input parameter id its factory type from one static map, which the
 * ParameterFactories override returns to every instance. Its twenty-three entries cover naming,
 * metering, input settings, ownership and gain compensation. Compared with the gain-compensated
 * input map, it adds the display gain mode, the two reset gain compensation entries and analogue
 * enable. It builds compensating trim gain and target gain with
 * CompensatingTrimGainParameterFactory, and input reference power with
 * CompensatedGainParameterFactory.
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
    /// Maps each analogue input parameter to the factory that builds it.
    /// </summary>
    internal sealed class StubSerializerMethodTree : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// DisplayGainModeFlag is built by IntParameterFactory rather than a switch factory. Both
        /// reset entries use the factory from the driver's own Construction namespace, and
        /// SampleRateConvert and AnalogueEnable share the latching flag factory. Each entry goes
        /// through Add, so a repeated id throws when the type is initialized, and every later use
        /// of the type then fails as well.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> ParameterFactoryMap = new Dictionary<AnalogueInputParameterId, Type>
                                                     {
                                                         { AnalogueInputParameterId.PortName, typeof(StringParameterFactory)}, 
                                                         { AnalogueInputParameterId.ChatNickName, typeof(StringParameterFactory)}, 
                                                         { AnalogueInputParameterId.ResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory)}, 
                                                         { AnalogueInputParameterId.Meter, typeof(MeterSlotParameterFactory)}, 
                                                         { AnalogueInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory)}, 
                                                         { AnalogueInputParameterId.PhantomPower, typeof(SwitchParameterFactory)}, 
                                                         { AnalogueInputParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)}, 
                                                         { AnalogueInputParameterId.AnalogueCorrectionGain, typeof(GainParameterFactory)}, 
                                                         { AnalogueInputParameterId.Trim, typeof(GainParameterFactory)}, 
                                                         { AnalogueInputParameterId.Pad, typeof(SwitchParameterFactory)}, 
                                                         { AnalogueInputParameterId.FilteringSkin, typeof(SwitchParameterFactory)}, 
                                                         { AnalogueInputParameterId.DisplayGainModeFlag, typeof(IntParameterFactory)}, 
                                                         { AnalogueInputParameterId.Polarity, typeof(SwitchParameterFactory)}, 
                                                         { AnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)}, 
                                                         { AnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}, 
                                                         { AnalogueInputParameterId.CompensatedGain, typeof(CompensatedGainParameterFactory)}, 
                                                         { AnalogueInputParameterId.CompensatingTrimGain, typeof(CompensatingTrimGainParameterFactory)}, 
                                                         { AnalogueInputParameterId.ResetGainCompensation, typeof(SB_16_12.Driver.Construction.ResetGainCompensationDeviceParameterFactory)}, 
                                                         { AnalogueInputParameterId.InputReferencePower, typeof(CompensatedGainParameterFactory)}, 
                                                         { AnalogueInputParameterId.CompensatingTargetGain, typeof(CompensatingTrimGainParameterFactory)}, 
                                                         { AnalogueInputParameterId.ResetGainCompensationReferencePowerDispatch, typeof(SB_16_12.Driver.Construction.ResetGainCompensationDeviceParameterFactory)}, 
                                                         { AnalogueInputParameterId.SampleRateConvert, typeof(LatchingFlagDeviceParameter.Factory)}, 
                                                         { AnalogueInputParameterId.AnalogueEnable, typeof(LatchingFlagDeviceParameter.Factory)}
            };
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            // Returns the shared dictionary rather than a copy, so a change through it would reach
            // every instance.
            get { return ParameterFactoryMap; }
        }
    }
}
