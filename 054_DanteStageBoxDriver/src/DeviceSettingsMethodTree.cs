/*
 * Pairs each device-level parameter id with the Type of the factory that serves it, and hands that
 * table to the ParameterFactoryLookup base through the ParameterFactories override. Several ids
 * share one factory type. Each domain ownership macro factory is registered twice, under a plain
 * id and under a Component id. SelectionStreamMethodTree keys a subset of these same pairings by
 * CompensatedDeviceParameterId.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal class DeviceSettingsMethodTree : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Collection-initializer entries go through Dictionary.Add, so a repeated key would throw
        /// while the type initializes and leave the class unusable; each id may appear once. The
        /// _48K and _96K multi-switch ids and the _48K validation id all map to
        /// MultiSwitchStateParameterFactory. _24BitMode and _96KMode both map to
        /// LogicalOrParameterFactory.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.SampleRate, typeof(IntParameterFactory) },
            { DeviceParameterId.SampleRateValidId, typeof(SwitchParameterFactory) },
            { DeviceParameterId._24BitModeParameterFactory, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId._48KMultiSwitchParameterFactory, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId._96KMultiSwitchParameterFactory, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId._96KModeParameterFactory, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId.OwnerNameDeviceParameterFactory, typeof(OwnerNameDeviceParameter.Factory) },
            { DeviceParameterId.LocalOwnershipStateDeviceParameterFactory, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { DeviceParameterId.OwnAllUnownedDomainsDeviceParameterFactory, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAllDomainsDeviceParameterFactory, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllOwnedDomainsDeviceParameterFactory, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId._48KMultiSwitchParameterFactoryValidation, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId.OwnAllUnownedDomainsDeviceParameterFactoryComponent, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAllDomainsDeviceParameterFactoryComponent, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllOwnedDomainsDeviceParameterFactoryComponent, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.AllowPrivateControl, typeof(SwitchParameterFactory) },
            { DeviceParameterId.ResetDeviceId, typeof(ResetDeviceMacroDeviceParameter.Factory) }
        };

        /// <summary>
        /// Returns the static table itself rather than a copy, so every instance sees the same
        /// entries.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
