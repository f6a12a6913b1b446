/*
 * Maps each digital input parameter id to the Type of factory that builds it, through a static
 * dictionary returned by the ParameterFactories override. The first six entries use the same
 * factories as the digital output lookup, and the input side adds the two ownership parameters.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;



using PRIRORA.SB_32_24;


namespace SB_32_24.Driver
{
    /// <summary>
    ///     The Digital Input card slot parameter key lookup. This returns the Type of
    ///     the parameter Factory using a card version number and parameter function id.
    /// </summary>
    internal sealed class DigitalInputParameterFactoryLookup: ParameterFactoryLookup<DigitalInputParameterId>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public DigitalInputParameterFactoryLookup()
        {
        }


        /// <summary>
        /// The runtime initializes the static field before its first read, so placing its
        /// declaration below this getter does not matter.
        /// </summary>
        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories { get { return outputID; } }
        /// <summary>
        /// Name and Label share StringParameterFactory. Level uses MeterSlotParameterFactory, and
        /// SignalClipFlag uses the overload flag factory.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> outputID = new Dictionary<DigitalInputParameterId, Type>()
        {
            {DigitalInputParameterId.Name,  typeof(StringParameterFactory)},
            {DigitalInputParameterId.Label,  typeof(StringParameterFactory)},
            {DigitalInputParameterId.ResetLabel,  typeof(ResetLabelMacroDeviceParameter.Factory)},
            {DigitalInputParameterId.Level,  typeof(MeterSlotParameterFactory)},
            {DigitalInputParameterId.SignalClipFlag,  typeof(SignalOverloadFlagParameterFactory)},
            {DigitalInputParameterId.Mute,  typeof(SwitchParameterFactory)},
            {DigitalInputParameterId.OwnerName,  typeof(OwnerNameDeviceParameter.Factory)},
            {DigitalInputParameterId.LocalOwnership,  typeof(LocalOwnershipStateDeviceParameter.Factory)},
        };
    }
}
