/*
 * Supplies the parameter factory table for CompensatedDeviceParameterId. A static dictionary pairs
 * each id with a factory type, and the ParameterFactories override gives the table to the
 * ParameterFactoryLookup base.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
  internal class PluginServiceDirectoryManager : ParameterFactoryLookup<CompensatedDeviceParameterId>
  {
    public PluginServiceDirectoryManager()
    {
    }

    /// <summary>
    /// Six ids are mapped. SignalOverload and SignalOverloadStorageProhibited both use
    /// LogicalOrParameterFactory, DeviceOverload uses the integer factory, and
    /// ClearSignalOverloadValues uses a switch. OwnerName and OwnerState use the nested Factory
    /// types of the ownership parameters. Ids not listed get no factory here.
    /// </summary>
    private static readonly Dictionary<CompensatedDeviceParameterId, Type> factoryTypes = new Dictionary<CompensatedDeviceParameterId, Type>()
    {
      {
        CompensatedDeviceParameterId.DeviceOverload,
        typeof (IntParameterFactory)
      },
      {
        CompensatedDeviceParameterId.SignalOverload,
        typeof (LogicalOrParameterFactory)
      },
      {
        CompensatedDeviceParameterId.SignalOverloadStorageProhibited,
        typeof (LogicalOrParameterFactory)
      },
      {
        CompensatedDeviceParameterId.OwnerName,
        typeof (OwnerNameDeviceParameter.Factory)
      },
      {
        CompensatedDeviceParameterId.OwnerState,
        typeof (LocalOwnershipStateDeviceParameter.Factory)
      },
      {
        CompensatedDeviceParameterId.ClearSignalOverloadValues,
        typeof (SwitchParameterFactory)
      }
    };

    /// <summary>
    /// Returns the one static table, shared by every instance.
    /// </summary>
    protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
    {
      get
      {
        return PluginServiceDirectoryManager.factoryTypes;
      }
    }
  }
}
