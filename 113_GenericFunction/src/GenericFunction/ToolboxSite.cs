/*
 * A real-valued Emulator with no acceleration limits that forwards each accepted result to an
 * optional linked partner.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  public class ToolboxSite : Emulator, ViewList
  {
    private FunctionContext linkedPartner;
    public FunctionContext LinkedPartner
    {
      get { return linkedPartner; }
      set { linkedPartner = value; }
    }
    /// <summary>
    /// Both acceleration limits are fixed to NaN, and previousHandler becomes the multiplier,
    /// defaulting to 1.
    /// </summary>
    public ToolboxSite(FunctionId queryID, DisplayAs activeFont, string[] sessionCache, DeviceConverter uriHandle, bool pathCache = false, ScaleType uriCache = ScaleType.Linear,
                       double previousHandler = 1,
                       DisplayUnits activePropStore = DisplayUnits.Unrestricted)
      : base(queryID, activeFont, sessionCache, uriHandle, pathCache, uriCache, double.NaN, double.NaN,
             previousHandler, activePropStore)
    {
    }


    /// <summary>
    /// Runs the base clamp first, so a non-real input throws before anything is forwarded. The base
    /// sets ignoreAction to false on every normal return, so forwarding happens whenever a partner
    /// is set.
    /// </summary>
    public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction)
    {
      ValueEventArgs convVal = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawVal, out ignoreAction);
      if (ignoreAction == false)
      {
        FunctionContext slave = LinkedPartner;
        if (slave != null)
        {
          slave.ReplacePane.SortDatabase(convVal, false);
        }
      }
      return convVal;
    }
  }
}
