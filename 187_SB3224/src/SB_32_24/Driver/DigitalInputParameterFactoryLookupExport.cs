using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
    /// <remarks>
    /// This class maps DigitalInputParameterId enumeration values to the equivalent DeviceParameter types.
    /// Because it's MEF managed, we can export it and it will be imported into our <see cref="RensaviaAudioOutputs"/> type with
    /// the correct mapping of ID values to DeviceParameter factories.
    /// </remarks>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DigitalInputParameterFactoryLookupExport : ParameterFactoryLookup<DigitalInputParameterId>
    {
        /// <summary>
        /// Digital inputs carry the ownership entries (Owner and LocalOwnershipState), which the
        /// input driver needs to build its ownership enforcer.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> factories =
            new Dictionary<DigitalInputParameterId, Type>
            {
                {DigitalInputParameterId.AtomicLabel, typeof(StringParameterFactory)},
                {DigitalInputParameterId.SourceText, typeof(StringParameterFactory)},
                {DigitalInputParameterId.StatsHub, typeof(MeterSlotParameterFactory)},
                {DigitalInputParameterId.SignalOverloadOn, typeof(SignalOverloadFlagParameterFactory)},
                {DigitalInputParameterId.Term, typeof(SwitchParameterFactory)},
                {DigitalInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
                {DigitalInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}
            };

        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories => factories;
    }
}
