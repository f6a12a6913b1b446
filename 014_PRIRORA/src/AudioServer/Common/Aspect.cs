/*
 * Lets a block reset selectively: it resets whatever its base class would, minus a caller-supplied
 * set of functions that keep their values through the reset.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class Aspect : ProcessingBlockResetGenericFunction
  {
    private readonly IEnumerable<GenericFunction> _additionalFunctions;

    public Aspect(string caption,
                  AssignerRegularity regularity,
                  int name,
                  int parentName,
                  ProcessingBlock currentValue,
                  IEnumerable<GenericFunction> functions,
                  string[] previousName = null)
      : base(caption, regularity, name, parentName, currentValue, previousName)
    {
      _additionalFunctions = functions;
    }

    protected override IEnumerable<GenericFunction> GetFunctionsToReset()
    {
      // Except compares by default equality, drops duplicates and runs lazily, so the stored
      // sequence is read again each time the result is enumerated.
      return base.GetFunctionsToReset().Except(_additionalFunctions);
    }
  }
}
