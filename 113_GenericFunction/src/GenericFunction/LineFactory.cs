/*
 * Passes text input straight through. Every constructor fixes the display kind to String and the
 * units to Unrestricted, and AssignerAction copies the incoming text into a new
 * TextValueEventArgs, throwing on any other value type.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  public class LineFactory : FunctionContext
  {
    public LineFactory(FunctionId queryID, string[] activeFont, ProjectAttribute sessionCache)
      : base(queryID, DisplayAs.String, activeFont, sessionCache, DisplayUnits.Unrestricted)
    {
    }

    public LineFactory(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, string[] pathCache, ProjectAttribute uriCache)
      : this(new FunctionId(queryID, activeFont, sessionCache, uriHandle), pathCache, uriCache)
    {
    }

    /// <summary>
    /// Wraps a single string in a one-element array so that it goes through the same array-based
    /// constructor.
    /// </summary>
    public LineFactory(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, string pathCache, ProjectAttribute uriCache)
      : this(new FunctionId(queryID, activeFont, sessionCache, uriHandle), new[]
                                                                             {
                                                                               pathCache
                                                                             }, uriCache)
    {
    }

    private static SeverityTraceSource traceSource = new SeverityTraceSource(@"TextGenericAssignerFunction", true);

    /// <summary>
    /// Returns a fresh TextValueEventArgs rather than the incoming object, and ignoreAction stays
    /// false. A non-text input is traced together with its runtime type and then thrown as
    /// ArgumentOutOfRangeException.
    /// </summary>
    public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction)
    {
      ignoreAction = false;
      TextValueEventArgs textVal = linkedRawVal as TextValueEventArgs;
      if (textVal == null)
      {
        traceSource.TraceEvent(
          System.Diagnostics.TraceEventType.Error, 0,
          @"linkedRawVal is not a TextValueEventArgs, it is {0}", linkedRawVal.GetType());
        throw new ArgumentOutOfRangeException(@"linkedRawVal is not a TextValueEventArgs");
      }
      return new TextValueEventArgs(textVal.TxtValue);
    }
  }
}
