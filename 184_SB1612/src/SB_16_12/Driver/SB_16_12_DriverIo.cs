/*
 * Provides the compensated analogue IO builder used by the B driver, plus parameter factory tables
 * for device-level compensated parameters and for Dante modules. Each table maps a parameter id to
 * the factory type and exposes the map through ParameterFactories. The dictionaries are static, so
 * every instance of a lookup class returns the same map.
 */
#region Imports

using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

#endregion

namespace SB_16_12.Driver
{
  /// <summary>
  /// Outputs match the plain analogue builder; only the input channel type differs, being
  /// CompensatedInputChannelDriver.
  /// </summary>
  internal sealed class CompensatedAnalogueIOBuilder : AudioDeviceIOBuilder<CompensatedInputChannelDriver, AnalogueOutputChannelDriver>
  {
    #region AudioDeviceIOBuilder Members

    protected override IEnumerable<CompensatedInputChannelDriver> BuildInputChannels(Slot slot)
    {
      return CompensatedInputChannelDriver.Create(slot, InputCount);
    }

    protected override IEnumerable<AnalogueOutputChannelDriver> BuildOutputChannels(Slot slot)
    {
      return AnalogueOutputChannelDriver.Create(slot, OutputCount);
    }

    #endregion
  }

  internal class CompensatedDeviceParameterFactories : ParameterFactoryLookup<CompensatedDeviceParameterId>
  {
    #region Factories

    /// <summary>
    /// AnySignalClipped and AnyAttentionEngaged both use LogicalOrParameterFactory. A duplicate key
    /// here would throw during type initialisation.
    /// </summary>
    private static readonly Dictionary<CompensatedDeviceParameterId, Type> factories =
      new Dictionary<CompensatedDeviceParameterId, Type>
      {
        {CompensatedDeviceParameterId.OperatingLevel, typeof(IntParameterFactory)},
        {CompensatedDeviceParameterId.AnySignalClipped, typeof(LogicalOrParameterFactory)},
        {CompensatedDeviceParameterId.AnyAttentionEngaged, typeof(LogicalOrParameterFactory)},
        {CompensatedDeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)},
        {CompensatedDeviceParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory)},
        {CompensatedDeviceParameterId.DeviceProtect, typeof(SwitchParameterFactory)}
      };

    #endregion

    #region ParameterFactoryLookup<CompensatedDeviceParameterId> Members

    /// <summary>
    /// Returns the shared static instance every time, so a change made through it would affect
    /// every lookup of this class.
    /// </summary>
    protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
    {
      get { return factories; }
    }

    #endregion
  }

  internal class DanteModuleParameterFactories : ParameterFactoryLookup<DanteModuleParameterId>
  {
    #region Factories

    /// <summary>
    /// The only entry is Fitted, which is built as a switch parameter.
    /// </summary>
    private static readonly Dictionary<DanteModuleParameterId, Type> factories =
      new Dictionary<DanteModuleParameterId, Type>
      {
        {DanteModuleParameterId.Fitted, typeof(SwitchParameterFactory)},
      };

    #endregion

    #region ParameterFactoryLookup<DanteModuleParameterId> Members

    protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories
    {
      get { return factories; }
    }

    #endregion
  }
}
