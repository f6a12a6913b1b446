/*
 * Supplies the factory table for device-wide parameters to the ParameterFactoryLookup base. It
 * covers total processing delay, external connection lock, owner and ownership state, the Owns,
 * OwnsOrTakes and Releases ids for GpioOutput and GpiOutput, Mute and Reset. Unlike the other
 * lookups here, this class is not sealed, so it can be derived from.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal class VectorOptionsDirectoryManager 
        : ParameterFactoryLookup<DeviceParameterId>
    {
        #region Public Properties

        /// <summary>
        /// The GpioOutput and GpiOutput ids map to the same three factory types, so each matching
        /// pair gets the same kind of parameter. ExternalConnectionLock uses
        /// LogicalOrParameterFactory, and Reset uses ResetDeviceMacroDeviceParameter.Factory rather
        /// than the reset label factory of the channel tables.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
        {
            {DeviceParameterId.TotalProcessingDelay, typeof(IntParameterFactory)},
            {DeviceParameterId.ExternalConnectionLock, typeof(LogicalOrParameterFactory)},
            {DeviceParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {DeviceParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {DeviceParameterId.GpioOutputOwns, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.GpioOutputOwnsOrTakes, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
            {DeviceParameterId.GpioOutputReleases, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.GpiOutputOwns, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.GpiOutputOwnsOrTakes, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
            {DeviceParameterId.GpiOutputReleases, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.Mute, typeof(SwitchParameterFactory)},
            {DeviceParameterId.Reset, typeof(ResetDeviceMacroDeviceParameter.Factory)}
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get { return parameterFactories; }
        }

        #endregion
    }
}
