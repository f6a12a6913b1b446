/*
 * Maps the device-wide parameter ids of the compensated variant to factory types, held in one
 * static dictionary that ParameterFactories returns. AnySolo and AnyFault are built by
 * LogicalOrParameterFactory. The SB 16.12 B driver later feeds every input's solo switches into
 * AnySolo and hands AnyLatchedFaults, built by IntParameterFactory, to each compensated analogue
 * input.
 */
namespace PRIRORA.SB_16_12.Driver
{
  using System;
  using System.Collections.Generic;
  using PRIRORA.IODevice.Control;
  using SolraLor.Domains;
  using TempestDante.IODevice;
  using TempestDante.IODevice.Construction;
  using OwnershipControl = TempestDante.IODevice.Ownership.Control;

  /// <summary>
  /// Parameter factories of the compensated device.
  /// </summary>
  internal class CompensatedDeviceParameterFactoryLookup:
    ParameterFactoryLookup<CompensatedDeviceParameterId>
  {
    #region Data
    private static readonly Dictionary<CompensatedDeviceParameterId, Type> factories =
      new Dictionary<CompensatedDeviceParameterId, Type>
      {
        { CompensatedDeviceParameterId.AnyLatchedFaults, typeof(IntParameterFactory) },
        { CompensatedDeviceParameterId.AnySolo, typeof(LogicalOrParameterFactory) },
        { CompensatedDeviceParameterId.AnyFault, typeof(LogicalOrParameterFactory) },
        { CompensatedDeviceParameterId.OwnerName, typeof(OwnershipControl.OwnerNameDeviceParameter.Factory) },
        { CompensatedDeviceParameterId.LocalOwnershipState, typeof(OwnershipControl.LocalOwnershipStateDeviceParameter.Factory) },
        { CompensatedDeviceParameterId.Identify, typeof(SwitchParameterFactory) },
      };
    #endregion


    protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
    {
      // The same shared map comes back on every call.
      get { return factories; }
    }
  }
}
