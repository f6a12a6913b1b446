/*
 * Maps real-valued input onto a range taken from its DeviceConverter. AssignerAction clamps an
 * incoming real value between that converter's SearchPath and CloseComponent. UnregisterControl
 * pairs the current display value with the converted one. CollatePrepareData copies the range,
 * multiplier, inversion, scale and acceleration limits into a RealPrepareEventArgs. The inverted
 * flag, scale type and limits are fixed at construction; only the multiplier can change
 * afterwards, and changing it calls PrepareAgain.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  public class Emulator : FunctionContext
  {
    private readonly bool inverted;
    private readonly ScaleType mappingRange;

    public bool PrintDeployment
    {
      get { return inverted; }
    }

    public ScaleType FindDockingPane
    {
      get { return mappingRange; }
    }

    private readonly double lowerLimit;

    public double UncheckResource
    {
      get { return lowerLimit; }
    }
    private readonly double upperLimit;

    public double EnableSymbol
    {
      get { return upperLimit; }
    }

    /// <summary>
    /// The only mutable setting. Every assignment through DisableToolbar calls PrepareAgain, even
    /// when the new value equals the old one, because the setter does not compare.
    /// </summary>
    private double multiplier;

    public double DisableToolbar
    {
      get { return multiplier; }
      set
      {
        multiplier = value;
        PrepareAgain();
      }
    }

    /// <summary>
    /// Shared by all instances and written to only by the error paths of the two conversion
    /// methods.
    /// </summary>
    private static SeverityTraceSource traceSource = new SeverityTraceSource(@"KnobGenericAssignerFunction", true);

    /// <summary>
    /// Both limits default to NaN and the multiplier to 1. The final units argument is passed to
    /// the base class and is not kept in a field here.
    /// </summary>
    public Emulator(FunctionId queryID, DisplayAs activeFont, string[] sessionCache, DeviceConverter uriHandle, bool pathCache = false, ScaleType uriCache = ScaleType.Linear,
                    double previousHandler = double.NaN, double activePropStore = double.NaN, double session = 1, DisplayUnits cancelList = DisplayUnits.Unrestricted)
      : base(queryID, activeFont, sessionCache, uriHandle, cancelList)
    {
      inverted = pathCache;
      mappingRange = uriCache;
      lowerLimit = previousHandler;
      upperLimit = activePropStore;
      multiplier = session;
    }

    /// <summary>
    /// Convenience overload that builds the FunctionId from its first four arguments and forwards
    /// the rest unchanged, in the same order.
    /// </summary>
    public Emulator(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, DisplayAs pathCache, string[] uriCache, DeviceConverter previousHandler,
                    bool activePropStore = false, ScaleType session = ScaleType.Linear, double cancelList = double.NaN, double syncObjectDisposed = double.NaN, double queryLength = 1,
                    DisplayUnits cancelCount = DisplayUnits.Unrestricted)
      : this(new FunctionId(queryID, activeFont, sessionCache, uriHandle), pathCache,
             uriCache, previousHandler, activePropStore,
             session, cancelList, syncObjectDisposed, queryLength, cancelCount)
    {
    }

    /// <summary>
    /// Clamps the real input to the converter's range. Example with SearchPath 0 and CloseComponent
    /// 10: 12 gives 10, -3 gives 0, and 4.5 stays 4.5. A non-real input, or a ReplacePane that is
    /// not a DeviceConverter, is traced and thrown rather than ignored. ignoreAction is false on
    /// every normal return.
    /// </summary>
    public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction)
    {
      ignoreAction = false;
      RealValueEventArgs realEvArgs = linkedRawVal as RealValueEventArgs;
      if (realEvArgs == null)
      {
        traceSource.TraceEvent(
          System.Diagnostics.TraceEventType.Error, 0,
          @"linkedRawVal is not a RealValueEventArgs");
        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
        throw new ArgumentOutOfRangeException(@"linkedRawVal is not a RealValueEventArgs");
      }
      DeviceConverter realGenFunc = ReplacePane as DeviceConverter;
      if (realGenFunc == null)
      {
        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"genericFunc isn't a RealGenericFunction - Not limiting range");
        throw new InvalidOperationException(@"genericFunc isn't a RealGenericFunction");
      }
      double fVal;
      // Every comparison against NaN is false, so a NaN input falls through both tests and is
      // returned unchanged.
      if (realEvArgs.RealValue > realGenFunc.CloseComponent)
      {
        fVal = realGenFunc.CloseComponent;
      }
      else if (realEvArgs.RealValue < realGenFunc.SearchPath)
      {
        fVal = realGenFunc.SearchPath;
      }
      else
      {
        fVal = realEvArgs.RealValue;
      }
      return new RealValueEventArgs(fVal);
    }

    /// <summary>
    /// Combines the display value and the converted value into one DisplayRealValueEventArgs. If
    /// either is not real, the mismatch is traced and the current display value is returned
    /// unchanged instead of throwing.
    /// </summary>
    public override ValueEventArgs UnregisterControl(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs convertedValue)
    {
      RealValueEventArgs currentReal = currentDisplayValue as RealValueEventArgs;
      RealValueEventArgs convertedReal = convertedValue as RealValueEventArgs;
      if (currentReal == null || convertedReal == null)
      {
        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"ConvertToOutput called, but value isn't RealValueEventArgs {0} {1}",
                               currentDisplayValue.GetType(), convertedValue.GetType());
        return currentDisplayValue;
      }
      return new DisplayRealValueEventArgs(currentReal.RealValue, convertedReal.RealValue);
    }

    /// <summary>
    /// Reuses an existing RealPrepareEventArgs or installs a new one, then refreshes every field
    /// from the converter and this instance before letting the base class finish. The casts require
    /// ReplacePane to be a DeviceConverter.
    /// </summary>
    protected override void CollatePrepareData()
    {
      RealPrepareEventArgs realPrepareData = PrepareData as RealPrepareEventArgs;
      if (realPrepareData == null)
      {
        realPrepareData = new RealPrepareEventArgs();
        PrepareData = realPrepareData;
      }

      realPrepareData.TravelMin = ((DeviceConverter)ReplacePane).SearchPath;
      realPrepareData.TravelMax = ((DeviceConverter)ReplacePane).CloseComponent;
      realPrepareData.TravelMultiplier = DisableToolbar;
      realPrepareData.TravelInverted = PrintDeployment;
      realPrepareData.MappingScale = FindDockingPane;
      realPrepareData.AccelerateBelow = UncheckResource;
      realPrepareData.AccelerateAbove = EnableSymbol;
      realPrepareData.ScaledMin = ((DeviceConverter)ReplacePane).DisposeOptions;
      realPrepareData.ScaledMax = ((DeviceConverter)ReplacePane).QuoteComponent;
      base.CollatePrepareData();
    }
  }
}
