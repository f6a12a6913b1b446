/*
 * Supplies the parameter factory table for device-level parameters. A static dictionary pairs each
 * DeviceParameterId with the type of the factory that builds it, and the ParameterFactories
 * override returns it to the ParameterFactoryLookup base. The entries cover overload reporting,
 * input path and output settings, owner and domain ownership actions, status, clearing overload
 * values and the compensated output meter.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
  internal class ToolboxDesignerDirectoryManager : ParameterFactoryLookup<DeviceParameterId>
  {
    public ToolboxDesignerDirectoryManager() : base()
    {
    }

    /// <summary>
    /// Thirteen ids are mapped. InputSignalOverload and OutputSignalOverload both use
    /// LogicalOrParameterFactory, and InputPath and OutputSettings both use
    /// MultiSwitchStateParameterFactory. TakeAll, OverrideAll and ReleaseAll each use their own
    /// nested ownership Factory, Status uses ComparisonParameterFactory, and CompensatedOutputMeter
    /// is built by ResetDeviceMacroDeviceParameter.Factory. Any id not listed has no factory here.
    /// </summary>
    private static readonly Dictionary<DeviceParameterId, Type> factoryTypes = new Dictionary<DeviceParameterId, Type>()
    {
      {
        DeviceParameterId.DeviceOverload,
        typeof (IntParameterFactory)
      },
      {
        DeviceParameterId.InputSignalOverload,
        typeof (LogicalOrParameterFactory)
      },
      {
        DeviceParameterId.InputPath,
        typeof (MultiSwitchStateParameterFactory)
      },
      {
        DeviceParameterId.OutputSignalOverload,
        typeof (LogicalOrParameterFactory)
      },
      {
        DeviceParameterId.OutputSettings,
        typeof (MultiSwitchStateParameterFactory)
      },
      {
        DeviceParameterId.OwnerName,
        typeof (OwnerNameDeviceParameter.Factory)
      },
      {
        DeviceParameterId.OwnerState,
        typeof (LocalOwnershipStateDeviceParameter.Factory)
      },
      {
        DeviceParameterId.TakeAll,
        typeof (OwnAllUnownedDomainsDeviceParameter.Factory)
      },
      {
        DeviceParameterId.OverrideAll,
        typeof (OwnOrTakeAllDomainsDeviceParameter.Factory)
      },
      {
        DeviceParameterId.ReleaseAll,
        typeof (ReleaseAllOwnedDomainsDeviceParameter.Factory)
      },
      {
        DeviceParameterId.Status,
        typeof (ComparisonParameterFactory)
      },
      {
        DeviceParameterId.ClearSignalOverloadValues,
        typeof (SwitchParameterFactory)
      },
      {
        DeviceParameterId.CompensatedOutputMeter,
        typeof (ResetDeviceMacroDeviceParameter.Factory)
      }
    };

    /// <summary>
    /// Returns the same static table on every call, shared by every instance of this class.
    /// </summary>
    protected override Dictionary<DeviceParameterId, Type> ParameterFactories
    {
      get
      {
        return ToolboxDesignerDirectoryManager.factoryTypes;
      }
    }
  }
}
