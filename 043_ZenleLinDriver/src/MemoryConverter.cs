/*
 * Tells the base lookup which factory type builds each GPI output parameter: the value uses the
 * shared switch factory, and the owner name and ownership status use the ownership parameter
 * factories.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;


namespace ZenleLin.Driver
{
  internal sealed class MemoryConverter : ParameterFactoryLookup<GpiOutputParameterId>
  {
    /// <summary>
    /// Static, so every instance shares one table; only these three ids have an entry.
    /// </summary>
    private static readonly Dictionary<GpiOutputParameterId,Type> Factories = new Dictionary<GpiOutputParameterId,Type>
    {
      { GpiOutputParameterId.GpiValue, typeof(SwitchParameterFactory) },
      { GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
      { GpiOutputParameterId.OwnershipStatus, typeof(LocalOwnershipStateDeviceParameter.Factory) }
    };
    /// <summary>
    /// This is the only link between the base lookup and the table above.
    /// </summary>
    protected override Dictionary<GpiOutputParameterId,Type> ParameterFactories { get { return Factories; } }
    public MemoryConverter() {}
  }
}
