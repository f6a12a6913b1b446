/*
 * Handles a real-valued function. ListPartition clamps the incoming RealValueEventArgs between the
 * CloneForm and ChangeWindow of the AssistantQueue in DeleteReference. TestTextFile pairs the
 * first and third values into a DisplayRealValueEventArgs. CollatePrepareData copies those bounds
 * and the scaling settings into a RealPrepareEventArgs. The scaling settings live in a FormInfo:
 * plain settings (not inverted, both acceleration values NaN) come from a static cache keyed by
 * multiplier and scale type, so instances with equal keys share one object. Writing CloseDomain
 * copies a shared FormInfo before changing it, and one lock guards both the cache and that check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  public class XmlFileConverter : MethodStack
  {
    protected const bool currentCancel = false;
    protected const double handlerMap = 1;
    protected const ScaleType optionsDisposed = ScaleType.Linear;

    /// <summary>
    /// Either a private FormInfo or one shared through keywordsInitialized; it must not be changed
    /// in place except through the copy in CloseDomain.
    /// </summary>
    private FormInfo rootNode;

    public XmlFileConverter(FunctionId nextPropStore, DisplayAs syncObjectCache, string[] activeManager, AssistantQueue wrapperDisposed, bool firstName = false,
      ScaleType filterInitialized = ScaleType.Linear, double timerInstance = Double.NaN, double firstKeywords = Double.NaN,
       double outputLength = 1, DisplayUnits handlerDisposed = DisplayUnits.Real): base(nextPropStore,
                                        syncObjectCache, activeManager, wrapperDisposed, handlerDisposed)
    {
      // Example: not inverted, both values NaN, multiplier 2 and Linear scale reuses the cached
      // object for key (2, Linear). Any non-NaN acceleration value gives the instance its own
      // FormInfo.
      if (!firstName &&
        Double.IsNaN(timerInstance) && Double.IsNaN(firstKeywords))
        rootNode = ReduceBookmark(outputLength, filterInitialized);

      else
        rootNode = new FormInfo(firstName, timerInstance,
          firstKeywords, outputLength, filterInitialized);
    }

    public XmlFileConverter(string nextPropStore, AssignerRegularity
      syncObjectCache, int activeManager, int wrapperDisposed, DisplayAs
      firstName, string[] filterInitialized, AssistantQueue timerInstance,
        bool firstKeywords = false, ScaleType outputLength = ScaleType.Linear,
        double handlerDisposed = Double.NaN, double lastUri = Double.NaN, 
        double idHandle = 1, DisplayUnits nextLock = DisplayUnits.Real):
        this(new FunctionId(nextPropStore, syncObjectCache, activeManager,
          wrapperDisposed), firstName, filterInitialized, timerInstance,
          firstKeywords, outputLength, handlerDisposed, lastUri, idHandle, nextLock)
    { }

    private static readonly SeverityTraceSource traceSource =
      new SeverityTraceSource("KnobGenericAssignerFunction", true);

    /// <summary>
    /// Cache of shared settings, compared by value through NetworkContext's equality; entries are
    /// only ever added.
    /// </summary>
    private static readonly Dictionary<NetworkContext, FormInfo> keywordsInitialized = new Dictionary<NetworkContext, FormInfo>();
    /// <summary>
    /// Lock object for both the cache and the shared-instance check in CloseDomain.
    /// </summary>
    private static readonly object previousWindow = new object();

    public bool AddOptions
    {
      get { return rootNode.DisconnectAspect; }
    }

    public ScaleType SplitToolbox 
    {
      get { return rootNode.DisableWindow; }
    }

    public double ResolveNode 
    {
      get { return rootNode.QuoteReference; }
    }

    public double RemoveTreeNode
    {
      get { return rootNode.UncheckMethod; }
    }

    public double CloseDomain
    {
      get { return rootNode.GenerateDockingPane;}
      set
      {
        lock (previousWindow) { 
          // FormInfo does not override Equals, so Contains matches by reference, and only the
          // cached objects themselves count as shared.
          if (keywordsInitialized.Values.Contains(rootNode))
            //copy on write - if this instance is shared, create a new, unshared one
            //and use that instead
            rootNode = new FormInfo(rootNode);
          // After the copy this instance owns rootNode, so the write does not reach other
          // instances still holding the cached object.
          rootNode.GenerateDockingPane = value;

        }
        // Runs outside the lock, after the new multiplier is in place.
        PrepareAgain();
      }
    }

    private void OpenDisk()
    {
    }

    /// <summary>
    /// Returns the cached FormInfo for the multiplier and scale, creating and storing it on first
    /// request. Lookup and add happen under one lock, so two threads cannot both try to add the
    /// same key.
    /// </summary>
    private static FormInfo ReduceBookmark(double nextPropStore,
      ScaleType syncObjectCache)
    {
      FormInfo activeManager;

      lock (previousWindow)
      {
        var wrapperDisposed = new NetworkContext(nextPropStore, syncObjectCache);

        if (!keywordsInitialized.TryGetValue(wrapperDisposed, out activeManager))
        {
          activeManager = new FormInfo(false, Double.NaN, Double.NaN,
            nextPropStore, syncObjectCache);
          keywordsInitialized.Add(wrapperDisposed, activeManager);
        }
      }
      return activeManager;
    }

    public override ValueEventArgs ListPartition(ValueEventArgs
      nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, out bool wrapperDisposed)
    {
      // Never set true here; out-of-range inputs are clamped, not rejected.
      wrapperDisposed = false;
      var firstName = activeManager as RealValueEventArgs;

      if (firstName == null)
      {
        traceSource.TraceEvent(
          TraceEventType.Error, 0, "linkedRawVal is not a RealValueEventArgs");

        traceSource.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);

        throw new ArgumentOutOfRangeException("linkedRawVal", activeManager, "linkedRawVal is not a RealValueEventArgs");

      }

      var rootNode = DeleteReference as AssistantQueue;

      if (rootNode == null)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "genericFunc isn't a RealGenericFunction - Not limiting range");
        throw new InvalidOperationException("genericFunc isn't a RealGenericFunction");
      }

      double result;
      // Example: with CloneForm 0 and ChangeWindow 10, 12 becomes 10, -3 becomes 0 and 4.5 stays
      // 4.5. A NaN input fails both comparisons and passes through unchanged.
      if (firstName.RealValue > rootNode.ChangeWindow)
        result = rootNode.ChangeWindow;
      else if (firstName.RealValue < rootNode.CloneForm)
        result = rootNode.CloneForm;
      else
        result = firstName.RealValue;

      return new RealValueEventArgs(result);
    }

    public override ValueEventArgs TestTextFile(ValueEventArgs nextPropStore,
      ValueEventArgs syncObjectCache, ValueEventArgs activeManager)
    {
      var rootNode = nextPropStore as RealValueEventArgs;
      var wrapperDisposed = activeManager as RealValueEventArgs;

      // Unlike ListPartition, a wrong type is logged and the first value is returned unchanged
      // instead of throwing.
      if (rootNode == null || wrapperDisposed == null)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0,
          "ConvertToOutput called, but value isn't RealValueEventArgs {0} {1}",
          nextPropStore.GetType(), activeManager.GetType());
        return nextPropStore;
      }

      // Only the first and third values are used; the second is ignored.
      return new DisplayRealValueEventArgs(rootNode.RealValue,
        wrapperDisposed.RealValue);
    }

    protected override void CollatePrepareData()
    {
      // Existing prepare data is reused when it is already a RealPrepareEventArgs; otherwise it is
      // replaced, so later calls update the same object.
      var syncObjectCache = PrepareData as RealPrepareEventArgs;

      if (syncObjectCache == null)
      {
        syncObjectCache = new RealPrepareEventArgs();
        PrepareData = syncObjectCache;
      }

      // Travel limits and scaled limits come from the AssistantQueue; the remaining fields come
      // from this instance's FormInfo through the properties above.
      syncObjectCache.TravelMin = ((AssistantQueue)DeleteReference).CloneForm;
      syncObjectCache.TravelMax = ((AssistantQueue)DeleteReference).ChangeWindow;
      syncObjectCache.TravelMultiplier = CloseDomain;
      syncObjectCache.TravelInverted = AddOptions;
      syncObjectCache.MappingScale = SplitToolbox;
      syncObjectCache.AccelerateBelow = ResolveNode;
      syncObjectCache.AccelerateAbove = RemoveTreeNode;
      syncObjectCache.ScaledMin = ((AssistantQueue)DeleteReference).ExitConfig;
      syncObjectCache.ScaledMax = ((AssistantQueue)DeleteReference).UncheckOutline;

      base.CollatePrepareData();
    }

    /// <summary>
    /// Scaling settings: inversion flag, two acceleration values, a multiplier and a scale type.
    /// Only the multiplier can change after construction.
    /// </summary>
    private class FormInfo
    {
      private readonly bool nextPropStore;
      private readonly double syncObjectCache;
      private readonly double activeManager;
      private readonly ScaleType firstName;
      private double wrapperDisposed;

      public FormInfo(bool nextPropStore = false, double syncObjectCache = Double.NaN,
                       double activeManager = Double.NaN, double wrapperDisposed = 1,
                       ScaleType firstName = ScaleType.Linear)
      {
        this.nextPropStore = nextPropStore;
        this.syncObjectCache = syncObjectCache;
        this.activeManager = activeManager;
        this.wrapperDisposed = wrapperDisposed;
        this.firstName = firstName; 
      }

      public FormInfo(FormInfo nextPropStore): this(nextPropStore.DisconnectAspect, nextPropStore.QuoteReference,
        nextPropStore.UncheckMethod, nextPropStore.GenerateDockingPane, nextPropStore.DisableWindow)
      {
      }

      public bool DisconnectAspect
      {
        get { return nextPropStore; }
      }

      public double QuoteReference
      {
        get { return syncObjectCache; }
      }

      public double UncheckMethod
      {
        get { return activeManager; }
      }

      public double GenerateDockingPane
      {
        get { return wrapperDisposed; }
        set { wrapperDisposed= value; }
      }

      public ScaleType DisableWindow
      {
        get { return firstName; }
      }
    }

    /// <summary>
    /// Cache key that compares multiplier and scale type by value, so equal pairs map to one
    /// FormInfo.
    /// </summary>
    private class NetworkContext : IEquatable<NetworkContext>
    {
      private readonly double nextPropStore;
      private readonly ScaleType syncObjectCache;

      public NetworkContext(double nextPropStore, ScaleType syncObjectCache)
      {
        this.nextPropStore = nextPropStore;
        this.syncObjectCache = syncObjectCache;
      }

      public double SearchPartition
      {
        get { return nextPropStore; }
      }

      public ScaleType DeployIcon
      {
        get { return syncObjectCache; }
      }

      public bool Equals(NetworkContext other)
      {
        // Example: a key of (1, Linear) built twice compares equal, so both lookups return the
        // same cached FormInfo.
        return SearchPartition == other.SearchPartition && 
          DeployIcon == other.DeployIcon;
      }

      public override bool Equals(object other)
      {
        if (ReferenceEquals(other, null)) return false;
        return other is NetworkContext && Equals((NetworkContext)other);
      }

      public override int GetHashCode()
      {
        // XOR of the two parts' hashes; this agrees with Equals because equal keys have equal
        // parts.
        return SearchPartition.GetHashCode() ^ DeployIcon.GetHashCode();
      }
    }

  }
}
