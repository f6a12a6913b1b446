using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
  sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
  {
    /// <summary>
    /// State is a plain switch, while OwnerName and LocalOwnership use ownership factories so each output's
    /// owner name and local ownership state are published as parameters.
    /// </summary>
    static readonly Dictionary<GpiOutputParameterId, Type> factories = new Dictionary<GpiOutputParameterId, Type>
    {
      { GpiOutputParameterId.State,   typeof(SwitchParameterFactory) },
      { GpiOutputParameterId.OwnerName,    typeof(OwnerNameDeviceParameter.Factory) },
      { GpiOutputParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory) },
    };

    protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
    {
      get
      {
        return factories;
      }
    }
  }
}
