using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace DanteStageBox.Driver
{
  sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
  {
    /// <summary>
    /// Action is a plain switch, while Owner and OwnState use ownership factories so each output's
    /// owner name and local ownership state are published as parameters.
    /// </summary>
    static readonly Dictionary<GpiOutputParameterId, Type> factories = new Dictionary<GpiOutputParameterId, Type>
    {
      { GpiOutputParameterId.Action,   typeof(SwitchParameterFactory) },
      { GpiOutputParameterId.Owner,    typeof(OwnerNameDeviceParameter.Factory) },
      { GpiOutputParameterId.OwnState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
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
