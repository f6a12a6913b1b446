using System;
using System.Collections.Generic;

using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice.Control;

namespace SB_32_24.Driver
{

    /// <summary>
    /// Lookup class for device parameters.
    /// </summary>
    /// <seealso cref="ParameterFactoryLookup{PortParameterId}"/>
    internal sealed class QueueScopeMethodTree : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        /// <summary>
        /// Gets the lookup collection of parameter factories.
        /// </summary>
        /// <value>The parameter factories.</value>
        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
        {
            // The map is shared statically and has no ownership entries. The combined ids
            // SpeakerAndMicNameOrReceiveChannelSubscriptionSource and ResetLabelMacroOrLatchReset
            // each still map to one factory, either a string factory or the reset-label macro
            // factory.
            get { return factories; }
        }

        /// <summary>
        /// Dictionary-based collection of parameter id/type pairs representing
        /// device parameters and their associated factory classes.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> factories =
            new Dictionary<DigitalOutputParameterId, Type>
            {
                { DigitalOutputParameterId.SignalName, typeof(StringParameterFactory) },
                { DigitalOutputParameterId.SpeakerAndMicNameOrReceiveChannelSubscriptionSource, typeof(StringParameterFactory) },
                { DigitalOutputParameterId.ResetLabelMacroOrLatchReset, typeof(ResetLabelMacroDeviceParameter.Factory) },
                { DigitalOutputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
                { DigitalOutputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
                { DigitalOutputParameterId.Output, typeof(SwitchParameterFactory) },
            };

    }

}
