/*
 * Maps device-level parameter ids to factory types for the ParameterFactoryLookup base through the
 * ParameterFactories override. Unlike the other lookups here, this class is not sealed, so a
 * subclass can reuse the same static table, and every instance returns one shared dictionary built
 * at type initialization.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal class ClientQueueEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.DeviceParameterId>
    {
        public ClientQueueEditorSerializer()
        {
        }

        /// <summary>
        /// Index is built as an integer and Selected through the logical-or factory. The ownership
        /// actions come in two sets with the same factory types, Take, OwnOrTake and Release, then
        /// AudioTake, AudioOwnOrTake and AudioRelease, so only their keys tell the two sets apart.
        /// A duplicate key would throw on initialization.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.Index, typeof(PRIRORA.TempestDante.IODevice.Construction.IntParameterFactory) },
            { DeviceParameterId.Selected, typeof(PRIRORA.TempestDante.IODevice.Construction.LogicalOrParameterFactory) },
            { DeviceParameterId.OwnerName, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
            { DeviceParameterId.MyOwnershipState, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
            { DeviceParameterId.Take, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTake, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.Release, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.AudioTake, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.AudioOwnOrTake, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.AudioRelease, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.PeekQuality, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
            { DeviceParameterId.ResetDevice, typeof(PRIRORA.TempestDante.IODevice.Control.ResetDeviceMacroDeviceParameter.Factory) }
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
