/*
 * Turns switch events into a boolean state and that state into an LED setting. ListPartition maps
 * On to true, Off to false and Pressed to the inverse of the current boolean; it flags unknown
 * values and non-switch inputs through wrapperDisposed. TestTextFile picks one of three ActionSet
 * values from two booleans and returns it as a LedValueEventArgs. GenerateMenu replaces any of
 * those sets and then calls GenerateConnection. SymbolDesigner adds forwarding of each unflagged
 * result to a linked partner.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  public class TextFile : MethodStack
  {
    private static readonly SeverityTraceSource traceSource =
      new SeverityTraceSource("SwitchGenericAssignerFunction", true);

    /// <summary>
    /// Shared green, red and off sets with no colours; the constructor copies them into each
    /// instance's three slots.
    /// </summary>
    protected static readonly ActionSet handlerList = new
      ActionSet(LedStatus.Green);

    protected static readonly ActionSet queryToken = new
      ActionSet(LedStatus.Red);

    protected static readonly ActionSet previousPath = new
      ActionSet(LedStatus.Off);

    /// <summary>
    /// Per-instance sets: currentUrl for the true state, idPosition for the false state, and
    /// lastColor as an override in one case of TestTextFile.
    /// </summary>
    private ActionSet currentUrl;
    private ActionSet idPosition;
    private ActionSet lastColor;

    public TextFile(FunctionId nextPropStore, string[] syncObjectCache,
                         IconDesigner activeManager) : base(nextPropStore, DisplayAs.LedColor, syncObjectCache,
      activeManager, DisplayUnits.Real)
    {
      currentUrl = handlerList;
      idPosition = queryToken;
      lastColor = previousPath;
    }

    public TextFile(string nextPropStore, AssignerRegularity syncObjectCache,
      int activeManager, int wrapperDisposed, string[] firstName, IconDesigner
      filterInitialized) : this(new FunctionId(nextPropStore, syncObjectCache, activeManager, wrapperDisposed),
      firstName, filterInitialized)
    {
    }

    /// <summary>
    /// Single-name overload that wraps the name in a one-element array.
    /// </summary>
    public TextFile(string nextPropStore, AssignerRegularity syncObjectCache,
      int activeManager, int wrapperDisposed, string firstName, IconDesigner filterInitialized): this(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, new[]{ firstName}, filterInitialized)
    {
    }

    private void OpenDisk()
    {
    }

    public void GenerateMenu(ActionSet nextPropStore = null,
      ActionSet syncObjectCache = null, ActionSet activeManager = null)
    {
      // A null argument keeps the current set, so a caller can replace just one of the three.
      if (nextPropStore != null) currentUrl = nextPropStore;
      if (syncObjectCache != null) idPosition = syncObjectCache;
      if (activeManager != null) lastColor = activeManager;

      // Called after the assignments, so it runs with the new sets already in place.
      GenerateConnection();
    }

    public override ValueEventArgs ListPartition(ValueEventArgs
      nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, out bool wrapperDisposed)
    {
      traceSource.TraceEvent(TraceEventType.Verbose, 0,
        "processing an input {0} current is {1}, {2}", activeManager,
        nextPropStore, syncObjectCache);

      wrapperDisposed = false;
      // The second argument is read as the current state; only the Pressed branch uses it.
      var firstName = syncObjectCache as BoolValueEventArgs;
      var rootNode = activeManager as SwitchValueEventArgs;

      bool result;
      if (rootNode == null)
      {
        traceSource.TraceEvent(
          TraceEventType.Error, 0, "SwitchGenericAssignerFunction {0} passed " +
           "value of type {1}",
          Name, activeManager.GetType());
        // The flag marks the false result as not a real state; SymbolDesigner skips forwarding
        // when it is set.
        wrapperDisposed = true;

        result = false;
      }
      else if (rootNode.SwitchValue == SwitchEventType.Pressed)
      {
        // Pressed toggles: a current true gives false, and a current false gives true.
        if (!firstName.BoolValue)
          result = true;
        else
          result = false;
      }
      else if (rootNode.SwitchValue == SwitchEventType.On)
      {
        result = true;
      }
      else if (rootNode.SwitchValue == SwitchEventType.Off)
      {
        result = false;
      }
      else
      {
        // Any other switch value is flagged the same way as a wrong input type.
        result = false;
        wrapperDisposed = true;
      }
      

      return BoolValueEventArgs.GetBoolValueEventArgs(result);

    }

    public override ValueEventArgs TestTextFile(ValueEventArgs
      nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager)
    {
      var firstName = (nextPropStore as BoolValueEventArgs).BoolValue;
      var wrapperDisposed = (syncObjectCache as BoolValueEventArgs).BoolValue;

      ActionSet rootNode;
      // Example: first false gives idPosition whatever the second is. First true and second false
      // gives lastColor unless its status is Off, in which case it gives currentUrl. Both true
      // gives currentUrl.
      if (firstName != true)
        rootNode = idPosition;
      else if (wrapperDisposed != true)
        rootNode = lastColor.LedStatus !=
          LedStatus.Off ? lastColor : currentUrl;
      else
        rootNode = currentUrl;

      return new LedValueEventArgs(rootNode.LedStatus,
                                   rootNode.MainColour, rootNode.AltColour);

    }

    /// <summary>
    /// LED setting made of a status plus main and alternative colours, fixed at construction
    /// because the setters are private.
    /// </summary>
    public class ActionSet
    {
      private LedStatus nextPropStore;
      private LedColourType syncObjectCache;
      private LedColourType activeManager;

      public ActionSet(LedStatus nextPropStore,
        LedColourType syncObjectCache = LedColourType.None, LedColourType activeManager = LedColourType.None)
      {
        LedStatus = nextPropStore;
        MainColour = syncObjectCache;
        AltColour = activeManager;

      }

      public LedStatus LedStatus
      {
        get { return nextPropStore; }

        private set { nextPropStore = value; }
      }

      public LedColourType MainColour
      {
        get { return syncObjectCache; }
        private set { syncObjectCache = value; }
      }

      public LedColourType AltColour
      {
        get { return activeManager; }
        private set { activeManager = value; }
      }
    }

  }

  public class SymbolDesigner : TextFile, DatabaseDictionary
  {

    public SymbolDesigner(FunctionId nextPropStore,
                         string[] syncObjectCache,
                         IconDesigner activeManager) : base(nextPropStore, syncObjectCache, activeManager)
    {
    }

    public MethodStack LinkedPartner
    {
      get; set;
    }

    /// <summary>
    /// Runs the switch logic first, then forwards the result to LinkedPartner's DeleteReference
    /// only when the base did not flag it.
    /// </summary>
    public override ValueEventArgs ListPartition(
      ValueEventArgs nextPropStore, ValueEventArgs syncObjectCache, ValueEventArgs activeManager, out bool wrapperDisposed)
    {
      var firstName = base.ListPartition(nextPropStore, syncObjectCache, activeManager, out wrapperDisposed);
      if (!wrapperDisposed)
      {
        var rootNode = LinkedPartner;
        if (rootNode != null)
          rootNode.DeleteReference.DisposeContext(firstName, false);
      }

      return firstName;
    }


  }

}
