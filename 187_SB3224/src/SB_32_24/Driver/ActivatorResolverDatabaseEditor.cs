using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

using PRIRORA.SB_32_24;




namespace SB_32_24.Driver
{
    /// <summary>
    ///     The Digital Output card slot parameter key lookup. This returns the Type of
    ///     the parameter Factory using a card version number and parameter function id.
    /// </summary>
    internal sealed class DigitalOutputParameterFactoryLookup: ParameterFactoryLookup<DigitalOutputParameterId>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public DigitalOutputParameterFactoryLookup()
        {
        }


        /// <summary>
        /// This table has no Owner or Ownership entries, so output channels get no ownership
        /// parameters from this lookup. Keys must be unique or type initialization throws.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> outputID = new Dictionary<DigitalOutputParameterId, Type>()
        {
            {DigitalOutputParameterId.Name,  typeof(StringParameterFactory)},
            {DigitalOutputParameterId.Label,  typeof(StringParameterFactory)},
            {DigitalOutputParameterId.ResetLabel,  typeof(ResetLabelMacroDeviceParameter.Factory)},
            {DigitalOutputParameterId.Level,  typeof(MeterSlotParameterFactory)},
            {DigitalOutputParameterId.SignalClipFlag,  typeof(SignalOverloadFlagParameterFactory)},
            {DigitalOutputParameterId.Mute,  typeof(SwitchParameterFactory)}
        };


        /// <summary>
        /// Returns the static table shared by every instance of this lookup.
        /// </summary>
        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories { get { return outputID; } }
    }
}
