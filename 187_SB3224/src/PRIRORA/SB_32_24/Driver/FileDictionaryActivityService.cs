/*
 * Maps the parameter ids of a digital input to their factory types and exports the table as one
 * shared ParameterFactoryLookup. Its label, meter, overload and presence entries use the same
 * factory types as the digital output mapping, and it adds the two ownership parameters, owner
 * name and local ownership state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FileDictionaryActivityService : ParameterFactoryLookup<DigitalInputParameterId>
    {
        /// <summary>
        /// The same static dictionary object is returned on each ParameterFactories read, so a
        /// change made through it would be seen by every caller.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> factories =
            new Dictionary<DigitalInputParameterId, Type>()
            {
                [DigitalInputParameterId.SubscribedChannelLabel] = typeof(StringParameterFactory),
                [DigitalInputParameterId.SubscribedDeviceName] = typeof(StringParameterFactory),
                [DigitalInputParameterId.MeterLevel] = typeof(MeterSlotParameterFactory),
                [DigitalInputParameterId.SignalOverload] = typeof(SignalOverloadFlagParameterFactory),
                [DigitalInputParameterId.SignalPresence] = typeof(SwitchParameterFactory),
                [DigitalInputParameterId.OwnerName] = typeof(OwnerNameDeviceParameter.Factory),
                [DigitalInputParameterId.LocalOwnershipState] = typeof(LocalOwnershipStateDeviceParameter.Factory)
            };

        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }
    }
}
