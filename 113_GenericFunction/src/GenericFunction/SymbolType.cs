/*
 * Extension that lazily maps a sequence of components to their GenericAssignerFunction values;
 * nothing is read until the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
  public static class SymbolType
  {
    public static IEnumerable<FunctionContext> AttachFile(this IEnumerable<ComponentContext> queryID)
    {
      return queryID.Select(GetFunction);
    }

    private static FunctionContext GetFunction(ComponentContext queryID)
    {
      return queryID.GenericAssignerFunction;
    }
  }
}
