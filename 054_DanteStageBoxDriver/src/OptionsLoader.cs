/*
 * Maps device-level parameter ids to factory types. These cover sample rate, digitisation and
 * Dante status, timeouts combined with LogicalOrParameterFactory, primary clock ownership, and the
 * domain ownership commands. MEF exports the class as a shared ParameterFactoryLookup, and the
 * static table reaches the base class through ParameterFactories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Unlike the other lookups in this driver, the class is not sealed, so a subclass could
    /// override ParameterFactories.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal class OptionsLoader :
        ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Two groups of commands use the same three ownership factories. The Select/Release ids
        /// and the ClockConfig ids each map to the OwnAllUnowned, OwnOrTake and ReleaseAllOwned
        /// factories. DanteStatus and ClockConfigLocalPresent both use
        /// MultiSwitchStateParameterFactory. Both timeout ids use LogicalOrParameterFactory. A
        /// repeated key would make Add throw during static initialization.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> _parameterFactories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.SampleRate, typeof(IntParameterFactory) },
            { DeviceParameterId.DigitalisationActive, typeof(SwitchParameterFactory) },
            { DeviceParameterId.DigitisationValid, typeof(SwitchParameterFactory) },
            { DeviceParameterId.DigitisationValidTimeout, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId.DanteStatus, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId.DanteStatusTimeout, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId.PrimaryClockOwner, typeof(OwnerNameDeviceParameter.Factory) },
            { DeviceParameterId.PrimaryClockOwnerState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { DeviceParameterId.SelectOwnAllUnownedDomainsCommand, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.SelectOwnOrTakeAllDomainsCommand, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllOwnedDomainsCommand, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },

            { DeviceParameterId.ClockConfigLocalPresent, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId.ClockConfigOwnAllUnownedDomainsCommand, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ClockConfigOwnOrTakeAllDomainsCommand, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ClockConfigReleaseAllOwnedDomainsCommand, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
        };

        /// <summary>
        /// Returns the static table itself, shared by every instance.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories =>
            _parameterFactories;
    }
}
