using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerService;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// MenuLayoutActivityService keeps the proxy controls created for one subscriber of the assigner service.
    /// Each proxy control has a control handle and is looked up by the function it hosts.
    /// </summary>
    internal class MenuLayoutActivityService
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerSubscriberInfo");

        /// <summary>
        /// Indicates that this connection (and therefore all the objects created) should remain
        /// valid. Used for quick testing is objects are still valid.
        /// </summary>
        private bool isActive = true;

        /// <summary>
        /// Inidcates that connection is active. 
        /// </summary>
        public bool BuildBitmap
        {
            get { return isActive; }
        }

        /// <summary>
        /// Provides access to the details of this subscriber.
        /// </summary>
        public AssignerServiceSubscriberInfo CloneWindow
        {
            get { return subscriber; }
        }

        /// <summary>
        /// Lock protecting the proxy control collections.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Contains all the proxy controls, indexed by control handle less the first control handle.
        /// </summary>
        private readonly List<DialogEventArgsActivityService> proxyControls = new List<DialogEventArgsActivityService>();

        /// <summary>
        /// Free indexes in the proxy control list, reused for new proxy controls.
        /// </summary>
        private readonly Queue<int> freeIndexes = new Queue<int>();

        /// <summary>
        /// Contans all the controls which have a function currently assigned and the function Id assigned is the key.
        /// </summary>
        private readonly Dictionary<ulong, DialogEventArgsActivityService> controlsByFunction = new Dictionary<ulong, DialogEventArgsActivityService>();

        /// <summary>
        /// Contains controls which were retired because their function Id was registered again
        /// with a different function handle.
        /// </summary>
        private readonly List<DialogEventArgsActivityService> retiredControls = new List<DialogEventArgsActivityService>();

        /// <summary>
        /// First control handle. Control handles are indexes in the proxy control list offset by this value.
        /// </summary>
        public const int categoryHeader = 101;

        /// <summary>
        /// The subscriber served.
        /// </summary>
        private AssignerServiceSubscriberInfo subscriber;

        /// <summary>
        /// Diagnostic name of the subscriber passed to the constructor.
        /// </summary>
        private readonly string diagName;

        /// <summary>
        /// Root of command tree to insert sub-commands into.
        /// </summary>
        private readonly CmdLevel rootCommands;

        private CmdLevel diagnosticCommands;

        /// <summary>
        /// Constructor for the client. Creates the internal objects required and adds the diagnostic
        /// commands. Needs a matching call to FreeMenu in order to release those resources.
        /// </summary>
        /// <param name="subscriberInfo"></param>
        /// <param name="parentCommands"></param>
        public MenuLayoutActivityService(AssignerServiceSubscriberInfo subscriberInfo, CmdLevel parentCommands)
        {
            subscriber = subscriberInfo;
            diagName = subscriber.ConnectionData.DiagName();
            rootCommands = parentCommands;
            AddDiagnostics(parentCommands);
        }

        /// <summary>
        /// Resets this object. Disconnects and expires all proxy controls, clears the collections
        /// and removes the diagnostic commands.
        /// </summary>
        public void FreeMenu()
        {
            // Controls are disconnected before the collections are cleared, because DisconnectAll
            // walks proxyControls.
            DisconnectAll();

            lock (syncRoot)
            {
                controlsByFunction.Clear();
                proxyControls.Clear();
                retiredControls.Clear();
                freeIndexes.Clear();
            }

            // After this line, methods that use subscriber fail, so FreeMenu must be the last call
            // made on this object.
            subscriber = null;

            isActive = false;

            RemoveDiagnostics();
        }

        /// <summary>
        /// Looks up the proxy control identifier to get the proxy control.
        /// </summary>
        /// <param name="controlHandle"></param>
        /// <returns></returns>
        public DialogEventArgsActivityService PublishDialog(int controlHandle)
        {
            lock (syncRoot)
            {
                // Control handles start at 101, so handle 101 maps to list index 0 and handle 105
                // to index 4. Anything below 101 becomes negative and falls into the out-of-range
                // branch.
                controlHandle -= MenuLayoutActivityService.categoryHeader;  // remove the start index to get a zero based index.

                if (controlHandle >= 0 && controlHandle < proxyControls.Count)
                {
                    // A slot is null once its control has been expired and its index queued for
                    // reuse. A handle pointing at such a slot is logged rather than returned.
                    if (proxyControls[controlHandle] != null)
                        return proxyControls[controlHandle];
                    ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "FindProxyControl: Proxy control for subscriber {0} control handle {1} is null.",
                                      subscriber.DiagName, controlHandle);
                    return null;
                }
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "FindProxyControl: Proxy control handle for subscriber {0} is out or range at {1}.",
                                  subscriber.DiagName, controlHandle);
                return null;

            }
        }

        /// <summary>
        /// Used when an assigner function is registered to return an appropriate control. Either an
        /// existing one, or a new one. 
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="functionHandle"></param>
        /// <param name="controlHandle"></param>
        /// <returns></returns>
        public DialogEventArgsActivityService ShowTemplate(FunctionId functionId, int functionHandle, out int controlHandle)
        {
            lock (syncRoot)
            {
                DialogEventArgsActivityService proxyControl;

                // The dictionary key is the function Id's 64-bit hash, so two functions with the
                // same hash share one entry.
                controlsByFunction.TryGetValue(functionId.HashU64, out proxyControl);

                if (proxyControl != null)
                {
                    // The same function Id registered with a new function handle means the old
                    // handles are stale. The old control is moved to the retire list instead of
                    // being expired here, so a later expiry carrying the old handle pair can still
                    // find it.
                    if (proxyControl.CopyToolboxAndClonePane != functionHandle)
                    {
                        // Retire this control, a new one is allocated below.
                        ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, 
                            "DIFFERENT FHANDLE Reconnect to existing proxy control for subscriber {0} function {1}", subscriber.DiagName, functionId);
                        // Remove from dict so we don't find it later if a new register for same function Id comes in!
                        controlsByFunction.Remove(functionId.HashU64);
                        // Put into this list so we can find it later
                        retiredControls.Add(proxyControl);
                    }
                    else
                    {
                        // The control is reused with its existing control handle, and only
                        // ConnectAddinAndClonePane is called on it.
                        proxyControl.ConnectAddinAndClonePane();
                        if(((TraceSource)trace).Switch.ShouldTrace(TraceEventType.Information))
                            ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0,
                                              "Reconnect to existing proxy control for subscriber {0} function {1}", subscriber.DiagName, functionId);
                        controlHandle = proxyControl.RebuildTeltanexAndClonePane;
                        return proxyControl;
                    }
                }

                // go create a new one, either extend list or take one off the top
                bool replace = false;
                // Freed indexes are reused before the list grows. For example, with list length 3
                // and no free index the new handle is 3 + 101 = 104; with index 1 queued it is
                // 102.
                if (freeIndexes.Count == 0)
                {
                    controlHandle = proxyControls.Count + MenuLayoutActivityService.categoryHeader;
                }
                else
                {
                    controlHandle = freeIndexes.Dequeue() + MenuLayoutActivityService.categoryHeader;
                    replace = true;
                }
                proxyControl = new DialogEventArgsActivityService(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index,
                                                    controlHandle, functionHandle, this);
                // A reused index already holds a null slot and is overwritten. A new index equals
                // the current count, so Add places the control at exactly controlHandle - 101.
                if (replace)
                    proxyControls[controlHandle - MenuLayoutActivityService.categoryHeader] = proxyControl;
                else
                    proxyControls.Add(proxyControl);

                // Add throws on a duplicate key. It cannot meet one here, because a matching entry
                // was either returned above or removed when retired.
                controlsByFunction.Add(functionId.HashU64, proxyControl);
                return proxyControl;
            }
        }

        /// <summary>
        /// Expires the proxy control hosting the indicated function handle and control handle.
        /// This is used when the subscriber has informed us that it has locally destroyed a function.
        /// The control is looked up by function Id first and then in the retire list.
        /// </summary>
        /// <param name="controlHandle"></param>
        /// <param name="functionHandle"></param>
        /// <param name="functionId"></param>
        public void PublishContext(int controlHandle, int functionHandle, FunctionId functionId)
        {
            // The matcher carries both handles so that the retire-list search matches on the pair,
            // not on the function Id.
            HandleMatcher matcher = new HandleMatcher();
            matcher.functionHandle = functionHandle;
            matcher.controlHandle = controlHandle;

            lock (syncRoot)
            {
                bool fromRetireList = false;

                DialogEventArgsActivityService control;
                controlsByFunction.TryGetValue(functionId.HashU64, out control);

                if (control != null)
                {
                    // The dictionary entry may belong to a newer registration of the same function
                    // Id. It is removed only when both handles match the ones being expired.
                    if (control.CopyToolboxAndClonePane == matcher.functionHandle && control.RebuildTeltanexAndClonePane == matcher.controlHandle) // double check
                    {
                        controlsByFunction.Remove(functionId.HashU64);
                    }
                    else
                    {
                        // In Dictionary with different function and/or control handle
                        control = null; // not here after all!
                    }
                }

                // Reached when the function Id is unknown or its entry holds different handles;
                // the old pair may then be in the retire list.
                if (control == null)
                {
                    // not in the dictionary, look in retire list
                    control = retiredControls.Find(matcher.Matches);
                    if (control != null)
                    {
                        retiredControls.Remove(control);
                        fromRetireList = true;
                    }
                }

                if (control != null)
                {
                    control.ConnectAddinAndClonePane();
                    // The slot is cleared only if it still holds this control. This stops a reused
                    // index that now hosts another control from being wiped.
                    if (proxyControls[control.RebuildTeltanexAndClonePane - MenuLayoutActivityService.categoryHeader] == control)
                    {
                        proxyControls[control.RebuildTeltanexAndClonePane - MenuLayoutActivityService.categoryHeader] = null;
                        freeIndexes.Enqueue(control.RebuildTeltanexAndClonePane - MenuLayoutActivityService.categoryHeader);
                        // Only subscribers whose callback version is 4 or higher are told that the
                        // handle pair has expired.
                        if (subscriber.CallbackVersion() >= 4)
                            subscriber.BatchReturnExpiredFunctionHandle(control.CopyToolboxAndClonePane, control.RebuildTeltanexAndClonePane);
                        // This runs last because it resets both handles to -2; reading them after
                        // this line would give the wrong slot and handles.
                        control.ReduceDiskAndClonePane();
                    }
                    else
                        ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.",
                                          fromRetireList ? "found in retire list" : "found in dictionary", diagName);
                }
                else
                    ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}", 
                        functionId, diagName, matcher.controlHandle, matcher.functionHandle);

            }

        }

        /// <summary>
        /// Private class used as predicate to find a control in a list by its handles.
        /// </summary>
        private sealed class HandleMatcher
        {
            public int functionHandle;
            public int controlHandle;

            public HandleMatcher() { }

            internal bool Matches(DialogEventArgsActivityService control)
            {
                return control.CopyToolboxAndClonePane == functionHandle && control.RebuildTeltanexAndClonePane == controlHandle;
            }
        }

        /// <summary>
        /// Sends a disconnect message to all controls and expires them. Called when this subscriber is freed.
        /// </summary>
        private void DisconnectAll()
        {
            lock (syncRoot)
            {
                // Null slots are ones already expired. Each live control gets
                // ConnectAddinAndClonePane before ReduceDiskAndClonePane resets its handles.
                foreach (DialogEventArgsActivityService pc in proxyControls)
                {
                    if (pc != null)
                    {
                        pc.ConnectAddinAndClonePane();
                        pc.ReduceDiskAndClonePane();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the proxy controls, passed through the filter when one is given.
        /// </summary>
        internal AssignableControl[] ExitTreeNode(Filter<AssignableControl> filter)
        {
            lock (syncRoot)
            {
                // The array still contains null entries for freed slots, so callers and filters
                // receive them as nulls.
                IEnumerable<AssignableControl> controls = proxyControls.AsEnumerable<AssignableControl>();
                return filter == null ? controls.ToArray<AssignableControl>() : filter(controls).ToArray<AssignableControl>();
            }
        }

        /// <summary>
        /// Add diagnostics to tree
        /// </summary>
        /// <param name="parentCommands"></param>
        private void AddDiagnostics(CmdLevel parentCommands)
        {
            // Builds the command name from the machine name in lower case, the short endpoint type
            // name and the instance id, each joined by an underscore.
            string name = string.Concat("Sub_",
                                subscriber.ConnectionData.EndpointMachineName.ToLower(),
                                "_",
                                subscriber.ConnectionData.EndpointType.ShortEnumName(),
                                "_",
                                subscriber.ConnectionData.InstanceId);
            diagnosticCommands = new CmdLevel(name, "Assigner subscriber diagnostics");
            diagnosticCommands.AddCmd(new Cmd("Show", "Show infomation on this subscriber", ShowInfo));
            diagnosticCommands.AddCmd(new NetworkSerializerActivityService("LPCons", "[options] List proxy controls (case sensitive). Help for options.",
                                    null, this).Cmd);

            parentCommands.AddCmd(diagnosticCommands);
        }

        // called from FreeMenu
        private void RemoveDiagnostics()
        {
            // Uses the same CmdLevel object that was added in AddDiagnostics, so removal relies on
            // that reference.
            rootCommands.RemoveCmd(diagnosticCommands);
        }

        private void ShowInfo()
        {
            Console.WriteLine("Subscriber info for {0}", diagName);
            RemoveAspect(" ");
            Console.WriteLine();
        }


        /// <summary>
        /// Writes diagnostic information on this subscriber to the console.
        /// </summary>
        /// <param name="preamble"></param>
        public void RemoveAspect(string preamble)
        {
            int dictionaryCount, listLength, filledCount, spareCount, retiredCount;
            // The counts are taken under the lock so they are consistent with each other. Console
            // output happens after the lock is released.
            lock (syncRoot)
            {
                dictionaryCount = controlsByFunction.Count;
                listLength = proxyControls.Count;
                filledCount = proxyControls.Count(f => f != null);
                spareCount = freeIndexes.Count;
                retiredCount = retiredControls.Count;
            }
            Console.WriteLine("{0}Proxy control dictionary count [{1}]", preamble, dictionaryCount);
            Console.WriteLine("{0}Proxy control list length [{1}]", preamble, listLength);
            Console.WriteLine("{0}Proxy control list locations which have a control [{1}]", preamble, filledCount);
            Console.WriteLine("{0}Spare proxy control index queue length [{1}]", preamble, spareCount);
            Console.WriteLine("{0}Retire list length [{1}]", preamble, retiredCount);
            Console.WriteLine("{0}Info on AssignerServiceSubscriberInfo:", preamble);
            // Nothing is shown after FreeMenu, because FreeMenu sets subscriber to null.
            subscriber?.Show(preamble + "  ");
        }

        public override string ToString()
        {
            return diagName + " Pctrls=" + controlsByFunction.Count + " ServiceInfo=" + subscriber;
        }
    }
}
