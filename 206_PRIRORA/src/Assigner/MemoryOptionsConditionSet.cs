using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.AssignerService;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner {
    /// <summary>
    /// The assigner-side part of the Assigner/Service communications contract is, on the Server side, provided by an instance of this class. 
    /// There is one of these for every service subscribed.
    /// </summary>
    internal class MemoryOptionsConditionSet {
		
		/// <summary>
		/// Offset added to every list index to form a control handle, and subtracted to get it
		/// back. With an offset of 101, slot 0 is handle 101 and slot 3 is handle 104, so handles
		/// below 101 never map to a slot.
		/// </summary>
		public const int wrapperLength = 101;

        private AssignerServiceSubscriberInfo subscriberInfo;  // Client-side endpoint to this subscriber's duplex connection
        
        /// <summary>
        /// Indexed by control handle minus wrapperLength. Expired slots are set to null rather than
        /// removed, so the indices of later controls, and the handles the subscriber holds, stay
        /// valid.
        /// </summary>
        private readonly List<CommandDesignerConditionSet> proxyControlList = new List<CommandDesignerConditionSet>();
        /// <summary>
        /// Each index queued here has a null entry in proxyControlList. Queue order makes the slot
        /// freed first the one reused first.
        /// </summary>
        private readonly Queue<int> spareControlHandleIndices = new Queue<int>(); // this is a queue of unused control handles on proxyControlList
        /// <summary>
        /// Keyed by FunctionId.HashU64. Holds at most one live proxy per function; a proxy
        /// displaced by a different function handle moves to retireList.
        /// </summary>
        private readonly Dictionary<ulong, CommandDesignerConditionSet> proxyControlsByFunctionId = new Dictionary<ulong, CommandDesignerConditionSet>();
        /// <summary>
        /// Proxies displaced from the dictionary but still occupying a list slot until the
        /// subscriber expires them by handle.
        /// </summary>
        private readonly List<CommandDesignerConditionSet> retireList = new List<CommandDesignerConditionSet>(); 
        private readonly string diagName;
        private readonly object syncRoot = new object();
        private readonly CmdLevel parentCmdLevel;
        private CmdLevel subscriberCmdLevel;
        private bool isOpen = true;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerSubscriberInfo");


        /// <summary>
        /// Construct a MemoryOptionsConditionSet wrapping the specified connection.
        /// </summary>
        public MemoryOptionsConditionSet(AssignerServiceSubscriberInfo subscriberInfo, CmdLevel parentLevel) {
            this.subscriberInfo = subscriberInfo;
            diagName = this.subscriberInfo.ConnectionData.DiagName();
            parentCmdLevel = parentLevel;
            AddDiagnosticCommands(parentLevel);
        }


        /// <summary>
        /// True until the MemoryOptionsConditionSet has been closed. 
        /// </summary>
        public bool ClosePage => isOpen;


        /// <summary>
        /// The subscriber info for this connection; null once closed.
        /// </summary>
        public AssignerServiceSubscriberInfo ViewDialog => subscriberInfo;

        /// <summary>
        /// Called when the subscriber connection has closed to close the callbacks,
        /// deregister controls etc.
        /// </summary>
        public void AddXmlFile() {
            // Controls are disabled before the collections are cleared, because DropAllControls
            // walks proxyControlList.
            DropAllControls();
            lock (syncRoot) {
                proxyControlsByFunctionId.Clear();
                proxyControlList.Clear();
                retireList.Clear();
                spareControlHandleIndices.Clear();
            }
            // After this, members that dereference subscriberInfo, such as lookup errors and
            // GenerateSymbol, would throw, so callers must stop using this instance once ClosePage
            // is false.
            subscriberInfo = null;
            isOpen = false;
            RemoveDiagnosticCommands();
        }

        /// <summary>
        /// Lookup the proxy control with the given control handle.  We manage a list of proxy controls 
        /// [this is to release references and let controls be released when they subscriber is gone]
        /// </summary>
        /// <param name="controlHandle">handle for the control</param>
        /// <returns>proxy control if it is present; null otherwise.</returns>
        public CommandDesignerConditionSet IncreaseConnection(int controlHandle) {
            lock (syncRoot) {
                // The incoming handle has the offset removed to give a list index; negative
                // results and indices past the end fall into the out-of-range branch.
                controlHandle -= MemoryOptionsConditionSet.wrapperLength;
                if (controlHandle >= 0 && controlHandle < proxyControlList.Count) {
                    if (proxyControlList[controlHandle] != null) return proxyControlList[controlHandle];
                    
                    // A null entry means the slot was expired and not yet reused.
                    trace.TraceEvent( TraceEventType.Error,0,"FindProxyControl: Proxy control for subscriber {0} control handle {1} is null.",subscriberInfo.DiagName, controlHandle);
                } else {
                    trace.TraceEvent(TraceEventType.Error,0,"FindProxyControl: Proxy control handle for subscriber {0} is out or range at {1}.", subscriberInfo.DiagName, controlHandle);
                }
                return null;
            }
        }

        /// <summary>
        /// Create a new proxy control and add it to the service subscriber, or reconnect
        /// to an existing proxy control for the same function ID and function handle.
        /// </summary>
        /// <param name="functionId">the function ID for which to create a control</param>
        /// <param name="functionHandle">Provided function handle for the function</param>
        /// <param name="controlHandle">control handle for the control.</param>
        /// <returns>the proxy control</returns>
        public CommandDesignerConditionSet DetachWindow(FunctionId functionId, int functionHandle, out int controlHandle) {
            lock (syncRoot) {
                // first check for an existing proxy - it's cheapest!
                proxyControlsByFunctionId.TryGetValue(functionId.HashU64, out var proxy);
                if ( proxy != null ) {
                    // yes, there is an existing proxy for that functionID.  The FunctionHandles had better agree
                    if (proxy.SplitBitmap != functionHandle) {
                        // This has been seen once - it's a problem with dual-headed service hosts crashing and restarting, and it seems benign
                        trace.TraceEvent(TraceEventType.Information, 0, "DIFFERENT FHANDLE Reconnect to existing proxy control for subscriber {0} function {1}", subscriberInfo.DiagName, functionId);
                        // The old proxy leaves the dictionary but keeps its list slot and handle
                        // until it is expired. Removing it here also lets the Add below succeed
                        // for the same key.
                        proxyControlsByFunctionId.Remove(functionId.HashU64);
                        retireList.Add(proxy);
                    } else {
                        // Reconnect the existing.
                        proxy.DisableDialog();
                        if (trace.Switch.ShouldTrace(TraceEventType.Information)) trace.TraceEvent(TraceEventType.Information, 0, "Reconnect to existing proxy control for subscriber {0} function {1}", subscriberInfo.DiagName, functionId);
                        // The existing handle is handed back, so the subscriber sees the same
                        // control handle as before.
                        controlHandle = proxy.CleanTeltanex;
                        return proxy;
                    }
                }

                {
                    // we get here if we had no existing match, or we had to drop out because of a different FHANDLE
                    bool reusedSlot = false;
                    // With no spare index, the handle is one past the current list end, e.g. 5
                    // slots give handle 5 + 101 = 106.
                    if (spareControlHandleIndices.Count == 0) {
                        // no  free slots on existing controlhandle control list array
                        // so the spareControlHandleIndices queue will be empty and we have
                        // to add a new slot
                        controlHandle = proxyControlList.Count + MemoryOptionsConditionSet.wrapperLength;
                    } else {
                        // free slot on controlhandle array - use it
                        controlHandle = spareControlHandleIndices.Dequeue() + MemoryOptionsConditionSet.wrapperLength;
                        reusedSlot = true; // remember who to release after we make the CommandDesignerConditionSet
                    }

                    // make the new CommandDesignerConditionSet with the control handle, function ID and functionhandle
                    proxy = new CommandDesignerConditionSet(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, controlHandle, functionHandle, this);

                    // store the new proxy control where it can be found from its control handle index
                    if (reusedSlot) {
                        // A reused slot already exists and is null, so it is overwritten in place;
                        // a fresh handle equals Count plus the offset, so Add puts the proxy
                        // exactly at that index.
                        proxyControlList[controlHandle - MemoryOptionsConditionSet.wrapperLength] = proxy;
                    } else {
                        proxyControlList.Add(proxy);
                    }

                    // store the new proxy control where it can be found from its function ID
                    proxyControlsByFunctionId.Add(functionId.HashU64, proxy);
                    return proxy;
                }
            }
        }

        /// <summary>
        /// Called by a proxy control when is has been expired (no longer used by the subscriber.)
        /// </summary>
        /// <param name="controlHandle">control handle used by the subscriber.</param>
        /// <param name="functionHandle">functionhandle supplied </param>
        /// <param name="functionId">function ID provided</param>
        public void DisableClient(int controlHandle, int functionHandle, FunctionId functionId) {
            lock (syncRoot) {
                bool fromRetireList = false;
                // find it working backwards from the FunctionId
                proxyControlsByFunctionId.TryGetValue(functionId.HashU64, out var proxy);
                if ( proxy != null ) {
                    // Both handles must match. A dictionary entry for the same function but a
                    // different handle belongs to a newer proxy and must not be expired here.
                    if (proxy.SplitBitmap == functionHandle && proxy.CleanTeltanex == controlHandle) {
                        proxyControlsByFunctionId.Remove(functionId.HashU64);
                    }
                    else {
                        proxy = null;
                    }
                }

                if ( proxy == null ) {
                    // search the retirement list, matching the control.
                    proxy = retireList.Find(rp => rp.SplitBitmap == functionHandle && rp.CleanTeltanex == controlHandle);
                    if (proxy != null) {
                        retireList.Remove(proxy);
                        fromRetireList = true;
                    }
                }

                if ( proxy != null ) {
                    proxy.DisableDialog();
                    // The slot is freed only if it still holds this proxy. This avoids clearing or
                    // re-queuing a slot already handed to another control, which would give two
                    // owners one index.
                    if ( proxyControlList[proxy.CleanTeltanex-MemoryOptionsConditionSet.wrapperLength] == proxy ) {
                        // free off the control handle
                        proxyControlList[proxy.CleanTeltanex-MemoryOptionsConditionSet.wrapperLength] = null;
                        // and recycle the control handle index
                        spareControlHandleIndices.Enqueue(proxy.CleanTeltanex-MemoryOptionsConditionSet.wrapperLength);
                        // if the client supports it, tell it the control handle is available for reuse
                        if (subscriberInfo.CallbackVersion() >= 4) {
                            subscriberInfo.BatchReturnExpiredFunctionHandle(proxy.SplitBitmap,proxy.CleanTeltanex);
                        }
                        proxy.ListToolbar();
                        return;
                    } else {
                        trace.TraceEvent(TraceEventType.Error,0,"ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.",fromRetireList?"found in retire list":"found in dictionary", diagName);
                    }
                } else {
                    trace.TraceEvent(TraceEventType.Error,0,"ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}",functionId, diagName, controlHandle, functionHandle);
                }
            }
        }

        /// <summary>
        /// Drop all controls - the subscriber is shutting down
        /// Don't clear the control collection
        /// </summary>
        private void DropAllControls() {
            lock (syncRoot) {
                // The list is left populated here; AddXmlFile clears it afterwards under the same
                // lock.
                foreach (CommandDesignerConditionSet p in proxyControlList) {
                    if (p != null) {
                        p.DisableDialog();
                        p.ListToolbar();
                    }
                }
            }
        }

        /// <summary>
        /// List of proxy controls matching filter
        /// </summary>
        /// <param name="filter">Select the proxy controls matching this filter</param>
        /// <returns>selected proxy controls</returns>
        internal AssignableControl[] NavigateDomain(Filter<AssignableControl> filter) {
            lock ( syncRoot ) {
                // Null slots of expired controls are skipped. The array is built inside the lock,
                // so the filter runs over a stable list.
                var controls = proxyControlList.WhereNotNull().AsEnumerable();
                return filter == null ? controls.ToArray() : filter(controls).ToArray();
            }
        }

        private void AddDiagnosticCommands(CmdLevel parentLevel) {
            // Level name built from the machine name, endpoint type and instance id, so each
            // subscriber gets its own command level under the parent.
            var levelName = "Sub_" + subscriberInfo.ConnectionData.EndpointMachineName.ToLower()+"_"+ subscriberInfo.ConnectionData.EndpointType.ShortEnumName() + "_" + subscriberInfo.ConnectionData.InstanceId;
            subscriberCmdLevel = new CmdLevel(levelName,"Assigner subscriber diagnostics");
            subscriberCmdLevel.AddCmd(new Cmd("Show","Show information on this subscriber", ShowCmd));
            subscriberCmdLevel.AddCmd(new BookmarkListConditionSet("LPCons","[options] List proxy controls (case sensitive). Help for options.",null, this).Cmd);
            parentLevel.AddCmd(subscriberCmdLevel);
        }

        private void RemoveDiagnosticCommands() {
            parentCmdLevel.RemoveCmd(subscriberCmdLevel);
        }

        private void ShowCmd() {
            Console.WriteLine("Subscriber info for {0}",diagName);
            GenerateSymbol(" ");
            Console.WriteLine();
        }

        /// <summary>
        /// Print summary info on state of proxy controls
        /// </summary>
        /// <param name="prefix">Prefix for each output line</param>
        internal void GenerateSymbol(string prefix) {
            int dictionaryCount, listLength, populatedCount, spareCount, retireCount;
            // Counts are taken under the lock and printed after it, so console output never holds
            // syncRoot.
            lock (syncRoot) {
                dictionaryCount = proxyControlsByFunctionId.Count;
                listLength = proxyControlList.Count;
                // Can be lower than listLength by the number of freed slots, which normally equals
                // spareCount.
                populatedCount = proxyControlList.Count(rp => rp != null);
                spareCount = spareControlHandleIndices.Count;
                retireCount = retireList.Count;
            }
            Console.WriteLine("{0}Proxy control dictionary count [{1}]",prefix, dictionaryCount);
            Console.WriteLine("{0}Proxy control list length [{1}]",prefix, listLength);
            Console.WriteLine("{0}Proxy control list locations which have a control [{1}]",prefix, populatedCount);
            Console.WriteLine("{0}Spare proxy control index queue length [{1}]",prefix, spareCount);
            Console.WriteLine("{0}Retire list length [{1}]",prefix, retireCount);
            Console.WriteLine("{0}Info on AssignerServiceSubscriberInfo:",prefix);
            subscriberInfo?.Show(prefix + "  ");
        }

        /// <summary>
        /// Similar to a toString.
        /// </summary>
        public override string ToString() => $"{diagName} Pctrls={proxyControlsByFunctionId.Count} ServiceInfo={subscriberInfo}";
    }
}
