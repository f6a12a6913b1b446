/*
 * Turns switch events into an on/off boolean, and that boolean pair into an LED state.
 * AssignerAction decides the new value from the event kind and the current ungrouped value.
 * UnregisterControl picks one of three configurable LED states from the display and ungrouped
 * values. ClearStream caches the last inputs so that InsertXmlFile can replay them after the
 * states change. Each constructor starts from the shared default states.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  public class QueueScope : FunctionContext
  {
    public QueueScope(FunctionId queryID, string[] activeFont, ComponentContext sessionCache)
      : base(queryID, DisplayAs.Switch, activeFont, sessionCache, DisplayUnits.Unrestricted)
    {
      onState = DefaultOnState;
      offState = DefaultOffState;
      partialState = DefaultPartialState;
    }

    public QueueScope(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, string[] pathCache, ComponentContext uriCache)
      : this(new FunctionId(queryID, activeFont, sessionCache, uriHandle), pathCache, uriCache)
    {
    }

    public QueueScope(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, string pathCache, ComponentContext uriCache)
      : this(new FunctionId(queryID, activeFont, sessionCache, uriHandle), new[]
                                                                             {
                                                                               pathCache
                                                                             }, uriCache)
    {
    }

    private static SeverityTraceSource traceSource = new SeverityTraceSource("SwitchGenericAssignerFunction", true);

    /// <summary>
    /// Describes one LED appearance; both colours default to Off.
    /// </summary>
    public class TreeNodeService
    {
      public TreeNodeService(LedStatus led, LedColourType mainColour = LedColourType.Off, LedColourType altColour = LedColourType.Off)
      {
        LedStatus = led;
        MainColour = mainColour;
        AltColour = altColour;
      }
      public LedStatus LedStatus { get; set; }
      public LedColourType MainColour { get; set; }
      public LedColourType AltColour { get; set; }
    }

    private TreeNodeService onState;

    /// <summary>
    /// By default the on state shows LED On, the off state shows Flashing, and the partial state
    /// shows Off. A partial state whose status is Off makes UnregisterControl show the on state
    /// instead.
    /// </summary>
    private static readonly TreeNodeService DefaultOnState = new TreeNodeService(LedStatus.On);
    private TreeNodeService offState;
    private static readonly TreeNodeService DefaultOffState = new TreeNodeService(LedStatus.Flashing);
    private TreeNodeService partialState;
    private static readonly TreeNodeService DefaultPartialState = new TreeNodeService(LedStatus.Off);

    private ValueEventArgs lastDisplayValue;
    private ValueEventArgs lastUngroupedValue;
    private ValueEventArgs lastRawValue;

    /// <summary>
    /// Replaces only the states passed as non-null, then re-runs ClearStream with the cached inputs
    /// so the display reflects the new states. Nothing is replayed until ClearStream has run once
    /// with three non-null values.
    /// </summary>
    public void InsertXmlFile(TreeNodeService queryID = null, TreeNodeService activeFont = null, TreeNodeService sessionCache = null)
    {
      if (queryID != null)
      {
        onState = queryID;
      }
      if (activeFont != null)
      {
        offState = activeFont;
      }
      if (sessionCache != null)
      {
        partialState = sessionCache;
      }
      if (lastDisplayValue != null && lastUngroupedValue != null && lastRawValue != null)
      {
        ClearStream(lastDisplayValue, lastUngroupedValue, lastRawValue);
      }
    }

    /// <summary>
    /// Maps the event to a boolean. For example, ConsumerPushedToOn with a current ungrouped value
    /// of true gives false, so it toggles. ProviderPushedToOn and ProviderPushedToOff force true
    /// and false. Any other event, or a non-switch input, yields false with ignoreAction set. The
    /// consumer case requires the current value to be a BoolValueEventArgs.
    /// </summary>
    public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction)
    {
      traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, @"processing an input {0} current is {1}, {2}", linkedRawVal, currentDisplayValue,
                             currentUngroupedValue);
      ignoreAction = false;
      BoolValueEventArgs current = currentUngroupedValue as BoolValueEventArgs;
      SwitchValueEventArgs switchArgs = linkedRawVal as SwitchValueEventArgs;

      bool newVal = false;
      if (switchArgs == null)
      {
        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"SwitchGenericAssignerFunction {0} passed value of type {1}", Name,
                               linkedRawVal.GetType());
        ignoreAction = true;
        newVal = false;
      }
      else if (switchArgs.SwitchValue == SwitchEventType.ConsumerPushedToOn)
      {
        // Set to true if the consumer is pressing to on while we're off.
        if (current.BoolValue == false)
        {
          newVal = true;
        }
        else
        {
          // Pressing to on while already on turns it off.
          newVal = false;
        }
      }
      else if (switchArgs.SwitchValue == SwitchEventType.ProviderPushedToOn)
      {
        newVal = true;
      }
      else if (switchArgs.SwitchValue == SwitchEventType.ProviderPushedToOff)
      {
        newVal = false;
      }
      else
      {
        newVal = false;
        ignoreAction = true;
      }
      return new BoolValueEventArgs(newVal);
    }

    /// <summary>
    /// Both values must be BoolValueEventArgs. Example: a false display value gives offState
    /// whatever the ungrouped value is. A true display value with a false ungrouped value gives
    /// partialState, or onState when partial is Off. Both true give onState.
    /// </summary>
    public override ValueEventArgs UnregisterControl(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs convertedValue)
    {
      bool providerValue = (currentDisplayValue as BoolValueEventArgs).BoolValue;
      bool consumerValue = (currentUngroupedValue as BoolValueEventArgs).BoolValue;

      TreeNodeService val;
      if (!providerValue)
      {
        val = offState;
      }
      else
      {
        if (!consumerValue)
        {
          val = partialState.LedStatus == LedStatus.Off ? onState : partialState;
        }
        else
        {
          val = onState;
        }
      }
      return new LedValueEventArgs(val.LedStatus, val.MainColour, val.AltColour);
    }

    /// <summary>
    /// Caches all three inputs before delegating, which gives InsertXmlFile something to replay.
    /// </summary>
    protected override void ClearStream(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal)
    {
      lastDisplayValue = currentDisplayValue;
      lastUngroupedValue = currentUngroupedValue;
      lastRawValue = linkedRawVal;
      base.ClearStream(currentDisplayValue, currentUngroupedValue, linkedRawVal);
    }
  }
}
