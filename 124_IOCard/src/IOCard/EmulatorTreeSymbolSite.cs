/*
 * Pairs five parameters with fixed address sites and builds, for a given driver, a dictionary from
 * each parameter to the memory word the driver returns for that site. ChangeCommand walks the
 * static table in order, passing each parameter's name, site, option flag and a constant false to
 * ExitIconAndSaveStream.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
  internal struct EmulatorTreeSymbolSite
  {
    private readonly PaneListSymbolSite address;
    private readonly ParameterId parameterId;
    private readonly bool option;

    private EmulatorTreeSymbolSite( PaneListSymbolSite address, ParameterId parameterId, bool option )
    {
      this.address = address;
      this.parameterId = parameterId;
      this.option = option;
    }

    /// <summary>
    /// Keys must stay unique, because a repeated ParameterId makes ToDictionary throw
    /// ArgumentException.
    /// </summary>
    private static readonly EmulatorTreeSymbolSite[] entries =
    {
      new EmulatorTreeSymbolSite( PaneListSymbolSite.managerCollection, ParameterId.PhantomPower, false ),
      new EmulatorTreeSymbolSite( PaneListSymbolSite.valuesPosition, ParameterId.Attention, false ),
      new EmulatorTreeSymbolSite( PaneListSymbolSite.firstPath, ParameterId.Pad, false ),
      new EmulatorTreeSymbolSite( PaneListSymbolSite.timerDisposed, ParameterId.HpfIn, false ),
      new EmulatorTreeSymbolSite( PaneListSymbolSite.rootCategory, ParameterId.Limiter, false ),
    };

    public PaneListSymbolSite DisconnectBitmap
    {
      get { return address; }
    }

    public ParameterId DisposeFunction
    {
      get { return parameterId; }
    }

    public bool ConnectNode
    {
      get { return option; }
    }

    /// <summary>
    /// The driver is called once per entry, so each call makes five driver calls, and all five
    /// entries pass false as the option.
    /// </summary>
    public static Dictionary<ParameterId, WordInMemory> ChangeCommand( CardDriver activeSession )
    {
      return entries.ToDictionary(
        x => x.DisposeFunction,
        x => activeSession.ExitIconAndSaveStream(
               x.DisposeFunction.ToString(), x.DisconnectBitmap, x.ConnectNode, false ) );
    }
  }
}
