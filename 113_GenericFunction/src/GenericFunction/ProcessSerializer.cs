/*
 * Adds forwarding to the switch behaviour of QueueScope: each accepted result is passed on to an
 * optional linked partner.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  public class ProcessSerializer : QueueScope, ViewList
  {
    private FunctionContext linkedPartner;
    public FunctionContext LinkedPartner
    {
      get { return linkedPartner; }
      set { linkedPartner = value; }
    }
    public ProcessSerializer(FunctionId queryID, string[] activeFont, ComponentContext sessionCache)
      : base(queryID, activeFont, sessionCache)
    {
    }

    /// <summary>
    /// The partner is read once into a local. A null partner, or an action the base marked as
    /// ignored, skips forwarding, and the base result is returned either way.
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
