/*
 * Passes a regularity/regular pair through. ListPartition accepts only a
 * RegularityRegularValueEventArgs as its third argument and returns a fresh one with the same
 * Regularity and Regular; it ignores the other two arguments. CollatePrepareData takes the valid
 * regularities from DeleteReference, read as a ComponentCollection, stores them in the prepare
 * data, then hands over to the base. Both constructors reach the base with DisplayUnits.Real.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  public class ComponentService : MethodStack
  {
    private static readonly SeverityTraceSource traceSource =
      new SeverityTraceSource("RegularityRegularGenericAssignerFunction", true);

    public ComponentService(FunctionId nextPropStore,
                         string[] syncObjectCache,
                         ComponentCollection activeManager, DisplayAs wrapperDisposed = DisplayAs.RegularRegularitySwitch) :
      base(nextPropStore, wrapperDisposed, syncObjectCache,
      activeManager, DisplayUnits.Real)
    {
    }

    /// <summary>
    /// Convenience overload: the first four arguments become a FunctionId, and the rest go
    /// unchanged to the first constructor.
    /// </summary>
    public ComponentService(string nextPropStore, AssignerRegularity syncObjectCache,
      int activeManager, int wrapperDisposed, string[] firstName, ComponentCollection filterInitialized,
      DisplayAs timerInstance = DisplayAs.RegularRegularitySwitch): this(new FunctionId(nextPropStore, syncObjectCache, activeManager, wrapperDisposed),
      firstName, filterInitialized, timerInstance )
    {
    }

    public override ValueEventArgs ListPartition(ValueEventArgs
      nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, out bool wrapperDisposed)
    {
      // Cleared before the type check; this method never sets it true, so any value it returns is
      // unflagged.
      wrapperDisposed = false;
      var firstName = activeManager as RegularityRegularValueEventArgs;

      if (firstName == null)
      {
        // Both the wrong type and the stack trace are logged before throwing, so the failure is
        // recorded even if a caller catches the exception.
        traceSource.TraceEvent(
          TraceEventType.Error, 0, "linkedRawVal is not an RegularityRegularValueEventArgs, it is {0}", activeManager.GetType());

        traceSource.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);

        throw new ArgumentOutOfRangeException("linkedRawVal", "not a RegularityRegularValueEventArgs");

      }

      var newRegularity = firstName.Regularity;
      var regular = firstName.Regular;

      // A new instance is built rather than returning the input, so the result is a separate
      // object from the caller's argument.
      return new RegularityRegularValueEventArgs(newRegularity, regular);

    }

    protected override void CollatePrepareData()
    {
      // An existing prepare object is reused, so repeated calls update one instance.
      if (PrepareData == null)
        PrepareData = new RegularityRegularPrepareEventArgs();

      var rootNode = PrepareData as RegularityRegularPrepareEventArgs;
      var syncObjectCache = DeleteReference as ComponentCollection;

      rootNode.ValidRegularities = syncObjectCache.ViewMemory;

      // The base runs after ValidRegularities is filled, so it works with the updated prepare
      // data.
      base.CollatePrepareData();
    }
  }
}
