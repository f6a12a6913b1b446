/*
 * Validates the parameter-state collections that go with an operation result, with stricter rules
 * for results that write values. Set, Get and Update must supply the collection. Set and Update
 * must also have no missing state list and no null state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Implementation
{
  internal static class AspectEventArgs
  {
    public static bool AllocateTemplate(Result result)
    {
      switch (result)
      {
        case Result.Set:
        case Result.Get:
        case Result.Update:
          return true;
        default:
          return false;
      }
    }

    public static bool CheckAction(Result result)
    {
      switch (result)
      {
        case Result.Set:
        case Result.Update:
          return true;
        default:
          return false;
      }
    }

    public static void DetachMethod(this Result result, IEnumerable<ParameterStateCollection> parameterStates)
    {
      // The unbraced else binds to the inner if, so a null collection throws for Set, Get or
      // Update and is accepted without further checks for any other result.
      if (parameterStates == null)
        if (AllocateTemplate(result))
          throw new ArgumentNullException(nameof(parameterStates), @"Parameter states must be provided for result " + result);
        else
          return;

      var parameterStatesArray = parameterStates.ToArray();

      if (CheckAction(result))
      {
        if (parameterStatesArray.Any(x => x.States == null) ||
            parameterStatesArray.SelectMany(x => x.States).Any(x => x == null))
          throw new ArgumentException(nameof(parameterStates));
      }
    }
  }
}
