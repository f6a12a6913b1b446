/*
 * Wraps the standard knob assigner so every value it produces is clamped by the CommandDictionary
 * it drives. The base computes the raw result, LimitOutputValue on that dictionary limits it, and
 * both values are traced before the limited one is returned.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer.Common
{
  internal class SolutionStream : KnobGenericAssignerFunction
  {
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("PanLimitableAssignerFunction", SourceLevels.Warning);

    /// <summary>
    /// The same object passed to the base as the function, held here typed as CommandDictionary so
    /// its limiter can be called.
    /// </summary>
    private readonly CommandDictionary limitableFunction;

    public SolutionStream(string caption,
                          AssignerRegularity regularity,
                          int name,
                          int parentName,
                          DisplayAs displayAs,
                          string[] previousName,
                          CommandDictionary function)
      : base(caption, regularity, name, parentName, displayAs, previousName, function)
    {
      limitableFunction = function;
    }

    public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                                  ValueEventArgs currentUngroupedValue,
                                                  ValueEventArgs linkedRawInputVal,
                                                  out bool ignoreAction)
    {
      var returnUnlimited = base.AssignerAction(currentDisplayValue,
                                                currentUngroupedValue,
                                                linkedRawInputVal,
                                                out ignoreAction);

      // Limiting runs even when the base set ignoreAction, and the flag from the base is passed
      // out unchanged.
      var returnLimited = limitableFunction.LimitOutputValue(returnUnlimited);

      trace.TraceEvent(TraceEventType.Information,
                       0,
                       "AssignerAction: Limitable Function limited {0} to {1}.",
                       returnUnlimited,
                       returnLimited);

      return returnLimited;
    }
  }
}
