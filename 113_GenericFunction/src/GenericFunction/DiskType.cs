/*
 * An XmlFileConverter that also forwards its results to a linked partner. After the base clamps
 * the input, a result not flagged through wrapperDisposed is passed to DisposeContext on
 * LinkedPartner's DeleteReference, with false as the second argument. The constructor passes NaN
 * for both values that later feed AccelerateBelow and AccelerateAbove.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
  public class DiskType : XmlFileConverter, DatabaseDictionary
  {
    public DiskType(FunctionId nextPropStore, DisplayAs syncObjectCache, string[] activeManager, AssistantQueue
      wrapperDisposed, bool firstName = false, ScaleType filterInitialized = ScaleType.Linear, double
      timerInstance = 1, DisplayUnits firstKeywords = DisplayUnits.Real) :
      base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName,
      filterInitialized, Double.NaN, Double.NaN, timerInstance, firstKeywords)
    {
    }

    public MethodStack LinkedPartner
    {
      get; set;
    }

    public override ValueEventArgs ListPartition(
      ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, out bool wrapperDisposed)
    {
      var firstName = base.ListPartition(nextPropStore, syncObjectCache, activeManager, out wrapperDisposed);
      if (!wrapperDisposed)
      {
        var rootNode = LinkedPartner;
        // With no partner set, the result is still returned; only the forwarding is skipped.
        if (rootNode != null)
          rootNode.DeleteReference.DisposeContext(firstName, false);
      }

      return firstName;
    }
  }
}
