/*
 * Maps the parameter ids of a digital output to the factory types that build them, and offers that
 * table to the composition container as one shared ParameterFactoryLookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class DockingPaneQueueActivityService : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        /// <summary>
        /// Built once per process and returned unchanged by ParameterFactories.
        /// SwitchParameterFactory serves SignalPresence here, while meter level and overload each
        /// get their own factory type.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> factories =
            new Dictionary<DigitalOutputParameterId, Type>()
            {
                [DigitalOutputParameterId.TransmittingChannelName] = typeof(StringParameterFactory),
                [DigitalOutputParameterId.TransmittingDeviceName] = typeof(StringParameterFactory),
                [DigitalOutputParameterId.MeterLevel] = typeof(MeterSlotParameterFactory),
                [DigitalOutputParameterId.SignalOverload] = typeof(SignalOverloadFlagParameterFactory),
                [DigitalOutputParameterId.SignalPresence] = typeof(SwitchParameterFactory)
            };

        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }
    }
}
