namespace PRIRORA.Assigner {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using Severity;
  using PRIRORA.CmdInterp;
  using NetworkTypes;
  using global::AssignerService;
  using AssignerLib;

  /// <summary>
  /// Holds details of control info and index for a single subscriber
  /// </summary>
  internal class EditorDesignerRegistryTree {
    /// <summary>
    /// Handles start at this offset, so a handle below it maps to a negative index and is rejected;
    /// for example index 0 gives handle 101 and index 3 gives handle 104.
    /// </summary>
    public const int urlList = 101;                                 // offset added to an index in the control list to form the control handle
    private TreeNodeSerializer client;
    private readonly string subscriberName;                          // subscriber name for reporting
    private readonly SymbolScope parentTree;                  // root diagnostic report tree and command 
    private SymbolScope localTree;                 // service subscriber local report tree and command

    /// <summary>
    /// Slots are set to null when a control expires and are never removed, so an index, and with it
    /// a handle, stays fixed for a control's whole life.
    /// </summary>
    private readonly List<FunctionManagerRegistryTree> controlList = new List<FunctionManagerRegistryTree>();  // the aray of control 
    /// <summary>
    /// Indices of null slots in controlList; new controls take these first, so a handle number can
    /// come back for a different function.
    /// </summary>
    private readonly Queue<int> spareIndices = new Queue<int>();                        // queue of indexes of spare array items
    private readonly Dictionary<ulong, FunctionManagerRegistryTree> controlDictionary = new Dictionary<ulong, FunctionManagerRegistryTree>(); // dictionary of controls keyed on function id
    /// <summary>
    /// Controls pushed out of the dictionary by a new function handle wait here until expired with
    /// their old handles.
    /// </summary>
    private readonly List<FunctionManagerRegistryTree> retiredControls = new List<FunctionManagerRegistryTree>(); // retired, yet to expire controls for FHANDLES
    private readonly object syncRoot = new object();

    private bool running = true;                    // whether we're running 

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="client">client</param>
    /// <param name="parentTree">parent report tree under which to build local report tree and commands</param>
    public EditorDesignerRegistryTree(TreeNodeSerializer client, SymbolScope parentTree) {
      this.client = client;
      subscriberName = this.client.ConnectionData.DiagName();
      this.parentTree = parentTree;
      BuildReportTree(parentTree);
    }
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerSubscriberInfo", true);

    /// <summary>
    /// Returns true if we're running.
    /// </summary>
    public bool QuoteSymbol {
      get { return running; }
    }

    /// <summary>
    /// Returns the client for this subscriber connection
    /// </summary>
    public TreeNodeSerializer RebuildImage {
      get { return client; }
    }

    /// <summary>
    /// Clears all control info and indexes unregistering all controls.
    /// Doesn't remove the local report tree
    /// </summary>
    public void ResolveDockingPane() {
      // Runs before the collections are cleared, because it walks controlList to reach every live
      // control.
      UnregisterAllControls();
      lock (syncRoot) {
        controlDictionary.Clear();        // clear control dictionary
        controlList.Clear(); // clear control list
        retiredControls.Clear();      // clear retired controls
        spareIndices.Clear(); // clear spare indices
      }
      client = null; // not required
      running = false;
      // The report tree is removed last, after running is false.
      UnregisterReportTree();
    }

    /// <summary>
    /// Gets a control given a control handle.
    /// </summary>
    /// <param name="controlHandle">Control handle is the index in controlList plus the control list offset</param>
    /// <returns>The control</returns>
    public FunctionManagerRegistryTree CheckMenuItem(int controlHandle) {
      FunctionManagerRegistryTree control;
      lock (syncRoot) {
        // Turns the handle back into a list index; for example handle 105 becomes index 4.
        controlHandle -= EditorDesignerRegistryTree.urlList;
        if (controlHandle >= 0 && controlHandle < controlList.Count) {
          // A null slot means the handle was expired and not yet reused.
          if (controlList[controlHandle] != null) {
            control = controlList[controlHandle];
          } else {
            trace.TraceEvent(TraceEventType.Error,
              0,
              "FindProxyControl: Proxy control for client {0}({1}) control handle {2} is null.",
              client.ProcessNetwork, client.DisposeDirectory, controlHandle);
            control = null;
          }
        } else {
          trace.TraceEvent(TraceEventType.Error,
            0,
            "FindProxyControl: Proxy control handle for client {0}({1}) is out or range at {2}.",
            client.ProcessNetwork, client.DisposeDirectory, controlHandle);
          control = null;
        }
      }

      return control;
    }

    /// <summary>
    /// Gets an existing control given a function id, or creates one if it doesn't exist.
    /// Function identifies across an arena of clients.
    /// </summary>
    /// <param name="functionId">Function id</param>
    /// <param name="functionHandle">Function handle</param>
    /// <param name="controlHandle">(out) Control handle.</param>
    /// <returns>The control.</returns>
    public FunctionManagerRegistryTree HideMethod(FunctionId functionId, int functionHandle, out int controlHandle) {
      FunctionManagerRegistryTree control;
      bool reusedIndex;

      lock (syncRoot) {
        if (controlDictionary.TryGetValue(functionId.HashU64, out control)) {
          // The same function id with a different function handle is treated as a fresh
          // registration. The old control leaves the dictionary but keeps its list slot, so its
          // handle stays valid until it is expired.
          if (control.FreeEmulator != functionHandle) {
            // control exists but the function handle has been reset
            trace.TraceEvent(TraceEventType.Information,
              0,
              "DIFFERENT FHANDLE Reconnect to existing proxy control for client {0}({1}) function {2}",
              client.ProcessNetwork, client.DisposeDirectory, functionId);
            controlDictionary.Remove(functionId.HashU64);    // remove control from control dictionary
            retiredControls.Add(control); // move to retired list
          } else {                            
            // Called on every path that returns or releases an existing control.
            control.SearchDisk();
            if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
              trace.TraceEvent(TraceEventType.Information,
                0,
                "Reconnect to existing proxy control for client {0}({1}) function {2}",
                client.ProcessNetwork, client.DisposeDirectory, functionId);
            }
            controlHandle = control.OrderMemory;
            return control; // control exists, the function handle has not been reset; return existing control
          }
        }

        reusedIndex = false;
        // Spare slots are used before the list grows, which keeps the list no longer than the peak
        // number of live controls.
        if (spareIndices.Count == 0) {         // if index queue is empty
          controlHandle = controlList.Count + EditorDesignerRegistryTree.urlList;
        } else {
          controlHandle = spareIndices.Dequeue() + EditorDesignerRegistryTree.urlList;
          reusedIndex = true;
        }
        control = new FunctionManagerRegistryTree(functionId.Name, functionId.Regularity,
          functionId.Regular, functionId.Index, controlHandle, functionHandle, this);
        if (reusedIndex) {
          // A reused index always points at a null slot, so no live control is overwritten here.
          controlList[controlHandle - EditorDesignerRegistryTree.urlList] = control;  // add control to control list at existing index
        } else {
          controlList.Add(control);
        }
        // Cannot throw on a duplicate key, because any existing entry for this id returned above
        // or was removed.
        controlDictionary.Add(functionId.HashU64, control); // register function id to control in dictionary 
        return control;
      }
    }

    /// <summary>
    /// Expires a control and releases its resources, i.e. the control handle.
    /// Controls are disposed of by dispose or unregister managed functions.
    /// </summary>
    /// <param name="controlHandle">Control handle i.e. index within controlList plus the control list offset</param>
    /// <param name="functionHandle">The function handle, necessary in the even controlHandle is ambiguous</param>
    /// <param name="functionId">Function identifier - ditto</param>
    public void ExtractBuilder(int controlHandle, int functionHandle, FunctionId functionId) {
      bool fromRetireList;
      FunctionManagerRegistryTree control;
      lock (syncRoot) {
        fromRetireList = false;
        // A dictionary hit counts only if both the handle and the function handle match; otherwise
        // the retired list is searched, because the dictionary entry may belong to a newer
        // registration of the same function.
        controlDictionary.TryGetValue(functionId.HashU64, out control);
        if (control != null) {
          if (control.FreeEmulator == functionHandle && control.OrderMemory == controlHandle) {
            controlDictionary.Remove(functionId.HashU64);
          } else {
            control = null;
          }
        }
        if (control == null) {
          // Retired controls are matched by handles alone, since several may share a function id.
          control = retiredControls.Find((d) => d.FreeEmulator == functionHandle && d.OrderMemory == controlHandle);
          if (control != null) {
            retiredControls.Remove(control);
            fromRetireList = true;
          }
        }
        if (control != null) {
          control.SearchDisk();
          // The slot is checked by reference so that an index already handed to another control is
          // never cleared.
          if (object.ReferenceEquals(controlList[control.OrderMemory - EditorDesignerRegistryTree.urlList], control)) {
            controlList[control.OrderMemory - EditorDesignerRegistryTree.urlList] = null;
            // The index becomes spare only after its slot is nulled, so HideMethod can safely fill
            // it.
            spareIndices.Enqueue(control.OrderMemory - EditorDesignerRegistryTree.urlList);
            // The client is notified of the release only when DisposeTemplate reports 4 or more.
            if ((int)client.DisposeTemplate() >= 4) {
              client.AttachConfig(control.FreeEmulator, control.OrderMemory 
                /* passes the control's fhandle and chandle */);
            }
            control.RegisterResource();
          } else {
            trace.TraceEvent(TraceEventType.Error,
              0,
              "ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.",
              fromRetireList ? "found in retire list" : "found in dictionary", subscriberName);
          }
        } else {
          trace.TraceEvent(TraceEventType.Error,
            0,
            "ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}",
            functionId, subscriberName, controlHandle, functionHandle);
        }
      }
    }

    /// <summary>
    /// Unregisters all controls, not their info
    /// </summary>
    private void UnregisterAllControls() {
      lock (syncRoot) {
        // Clears nothing; the calling method empties the collections afterwards.
        foreach (FunctionManagerRegistryTree control in controlList) {
          if (control != null) {
            control.SearchDisk();
            control.RegisterResource();
          }
        }
      }
    }

    /// <summary>
    /// Gets the controls in the control list, optionally passed through a filter.
    /// </summary>
    /// <returns>An array of the controls</returns>
    internal AssignableControl[] ProcessNetwork(QueueDesigner.ClientResolver<AssignableControl> filter) {
      IEnumerable<AssignableControl> controls;
      lock (syncRoot) {
        // Includes the null slots of expired controls, so a filter that reads a member may meet
        // null entries.
        controls = controlList.AsEnumerable();
        // Evaluated inside the lock, so the returned array is a snapshot and later changes to the
        // list do not affect it.
        return filter == null
          ? controls.ToArray()
          : filter(controls).ToArray();
      }
    }

    /// <summary>
    /// Builds the local diagnostic report tree and commands
    /// </summary>
    /// <param name="rootTree">The root diagnostic report tree</param>
    private void BuildReportTree(SymbolScope rootTree) {
      // The name is built from the machine name in lower case, the endpoint type and the instance
      // id, so each subscriber connection has its own subtree name.
      string treeName = "Sub_" + client.ConnectionData.EndpointMachineName.ToLower() + "_" +
        client.ConnectionData.EndpointType.ShortEnumName() + "_" + client.ConnectionData.InstanceId;
      localTree = new SymbolScope(treeName, "Assigner subscriber diagnostics");

      localTree.HideMethod(new TeltanexScope("Show", "Show infomation on this subscriber", ShowCommand));
      localTree.HideMethod(new ClientEditorRegistryTree("LPCons", "[options] List proxy controls (case sensitive). Help for options.",
        null, this).Cmd);
      rootTree.HideMethod(localTree);
    }

    /// <summary>
    /// Unregisters the local report tree
    /// </summary>
    private void UnregisterReportTree() {
      parentTree.ExtractBuilder(localTree);
    }

    /// <summary>
    /// The 'Show' diagnostic command.
    /// </summary>
    private void ShowCommand() {
      Console.WriteLine("Subscriber info for {0}", subscriberName);
      ProcessSolution(" ");
      Console.WriteLine();
    }

    /// <summary>
    /// Dumps the counts for the registries.
    /// </summary>
    /// <param name="margin">A margin to indent the lines</param>
    public void ProcessSolution(string margin) {
      int dictionaryCount, listLength, occupiedCount, spareCount, retiredCount;
      lock (syncRoot) {
        // All counts are read under one lock so they agree with each other. The console writes
        // that follow happen outside the lock.
        dictionaryCount = controlDictionary.Count;
        listLength = controlList.Count;
        // The list length minus this count gives the number of expired slots, which should equal
        // the spare count.
        occupiedCount = controlList.Count(IsNotNull);
        spareCount = spareIndices.Count;
        retiredCount = retiredControls.Count;
      }
      Console.WriteLine("{0}Proxy control dictionary count [{1}]", margin, dictionaryCount);
      Console.WriteLine("{0}Proxy control list length [{1}]", margin, listLength);
      Console.WriteLine("{0}Proxy control list locations which have a control [{1}]", margin, occupiedCount);
      Console.WriteLine("{0}Spare proxy control index queue length [{1}]", margin, spareCount);
      Console.WriteLine("{0}Retire list length [{1}]", margin, retiredCount);
      Console.WriteLine("{0}Info on AssignerServiceSubscriberInfo:", margin);
      client?.ListMemory(margin + "  ");
    }

    /// <summary>
    /// Returns info on the subscriber.
    /// </summary>
    /// <returns>Fairly detailed info</returns>
    public override string ToString() {
      // Reads the dictionary count without the lock, so the number may be stale. Retired controls
      // are not counted.
      return subscriberName + " Pctrls=" + controlDictionary.Count + " ServiceInfo=" + client;
    }

    private static bool IsNotNull(FunctionManagerRegistryTree control) {
      var isNotNull = control != null;
      return isNotNull;
    }
  }
}
