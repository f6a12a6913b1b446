/*
 * Maps each device-level parameter id of the driver to the factory type that builds it, covering
 * ownership, release and reset parameters. The map is static and reaches the
 * ParameterFactoryLookup base through the ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace MadiBridge.Driver
{
  class DeviceParameterFactoryLookup:
    ParameterFactoryLookup<DeviceParameterId>
  {
    /// <summary>
    /// Built once when the type is initialized and shared by every instance. A duplicate key here
    /// would make Add throw, so the type's initialization would fail.
    /// </summary>
    private static readonly Dictionary<DeviceParameterId, Type> parameterFactories =
      new Dictionary<DeviceParameterId, Type>
      {
        {DeviceParameterId.OwnOwner, typeof(OwnerNameDeviceParameter.Factory)},
        {DeviceParameterId.OwnState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
        {DeviceParameterId.OwnUnowned, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
        {DeviceParameterId.OwnAll, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
        {DeviceParameterId.OwnRelease, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
        {DeviceParameterId.Reset, typeof(ResetDeviceMacroDeviceParameter.Factory)}
      };

    protected override Dictionary<DeviceParameterId, Type> ParameterFactories
    {
      get { return parameterFactories; }
    }
  }
}
