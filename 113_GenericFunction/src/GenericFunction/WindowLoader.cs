/*
 * A pass-through function. ListPartition returns its second argument unchanged, always sets
 * wrapperDisposed to true and ignores the third input. The constructor names the function NoFn and
 * marks both inputs and outputs optional.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
  public class WindowLoader : MethodStack
  {

    public WindowLoader(FunctionId nextPropStore, IconDesigner syncObjectCache) : base(nextPropStore,
      DisplayAs.Passthrough, new[] { "NoFn" }, syncObjectCache, DisplayUnits.Real)
    {
      SetInputValidity(InputValidity.Optional, true);
      SetOutputValidity(OutputValidity.Optional, true);
    }

    public WindowLoader(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int
      wrapperDisposed, IconDesigner firstName) : this(new FunctionId(nextPropStore, syncObjectCache, activeManager,
      wrapperDisposed), firstName)
    {
    }

    public override ValueEventArgs ListPartition(ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache,
      ValueEventArgs activeManager, out bool wrapperDisposed)
    {
      wrapperDisposed = true;

      return syncObjectCache;
    }
  }
}
