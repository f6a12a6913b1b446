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
    /// <seealso cref="ParameterFactoryLookup{PortParameterId}"/>
    internal sealed class DirectoryEditorMethodTree : ParameterFactoryLookup<DigitalInputParameterId>
    {
        /// <summary>
        /// Gets the lookup collection of parameter factories.
        /// </summary>
        /// <value>The parameter factories.</value>
        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
        {
            // The map is shared statically by all instances. Compared with
            // ConnectionStreamMethodTree, it has no gain, phase, mode, copy, paste or latching
            // entries, so digital inputs expose only naming, metering, the input switch and
            // ownership.
            get { return factories; }
        }

        /// <summary>
        /// Dictionary-based collection of parameter id/type pairs representing
        /// device parameters and their associated factory classes.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> factories =
            new Dictionary<DigitalInputParameterId, Type>
            {
                { DigitalInputParameterId.SignalName, typeof(StringParameterFactory) },
                { DigitalInputParameterId.SpeakerAndMicName, typeof(StringParameterFactory) },
                { DigitalInputParameterId.ResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
                { DigitalInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
                { DigitalInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
                { DigitalInputParameterId.Input, typeof(SwitchParameterFactory) },
                { DigitalInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                { DigitalInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            };

    }

}
