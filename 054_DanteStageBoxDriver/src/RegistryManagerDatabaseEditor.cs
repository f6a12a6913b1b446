using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver {
  /// <summary>
  /// Parameter Factory wrapper class matching GPI output parameter IDs with parameter factories.
  /// </summary>
  internal sealed class RegistryManagerDatabaseEditor : PRIRORA.IODevice.Control.ParameterFactoryLookup<GpiOutputParameterId> {

    /// <summary>
    /// Lookup table matching parameter IDs to parameter factories.
    /// </summary>
    private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories = new Dictionary<GpiOutputParameterId, Type>() {
      { GpiOutputParameterId.Switch, typeof(SwitchParameterFactory)},
      { GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)},
      { GpiOutputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}
    };

    /// <summary>
    /// A lookup table matching parameter identifiers to parameter factories.
    /// </summary>
    protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories { get => parameterFactories; }

  }
}
