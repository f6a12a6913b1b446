/*
 * Tells the base lookup how each device-level parameter is built. DisconnectFunction, the switch
 * that ProcessTree watches to set the output status, uses the shared switch factory. The three
 * domain-ownership macros and the device reset each use their own factory. The table is static and
 * has five entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;


namespace ZenleLin.Driver
{
  internal class ToolbarFactory : ParameterFactoryLookup<DeviceParameterId>
  {
    private static readonly Dictionary<DeviceParameterId,Type> Factories = new Dictionary<DeviceParameterId,Type>
    {
      { DeviceParameterId.DisconnectFunction, typeof(SwitchParameterFactory) },
      { DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
      { DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
      { DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
      { DeviceParameterId.ResetDevice, typeof(ResetDeviceMacroDeviceParameter.Factory) }
    };
    /// <summary>
    /// This is how the base lookup reads the table.
    /// </summary>
    protected override Dictionary<DeviceParameterId,Type> ParameterFactories { get { return Factories; } }
  }
}
