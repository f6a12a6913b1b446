/*
 * Keeps the proxy controls that one subscriber holds, indexed three ways under one lock. A list
 * position plus 101 is the control handle, a dictionary maps each function hash to its live
 * control, and a retired list holds controls replaced by a new function handle.
 * AcquireProxyControl returns or creates controls, filling freed list slots from a queue of spare
 * indices before appending. ExpireProxyControl frees a slot and queues its index for reuse.
 * Disconnect expires each control still in the list, clears all four collections and removes the
 * diagnostic command level the constructor registered.
 */
namespace PRIRORA.Assigner
{
    internal class AssignerSubscriberInfo
    {

        /// <summary>
        /// Handles start here, so list index 0 maps to handle 101 and index 3 to handle 104;
        /// ProxyAssignerFunction accepts only control handles of 101 or more, or -1.
        /// </summary>
        public const int FirstControlHandle = 101;

        public AssignerSubscriberInfo(PRIRORA.AssignerService.AssignerServiceSubscriberInfo serviceInfo, PRIRORA.CmdInterp.CmdLevel parentCmdLevel)
        {
            this.serviceInfo = serviceInfo;
            // The name is read once and kept readonly so error traces can still name the
            // subscriber after Disconnect sets serviceInfo to null.
            diagName = ((PRIRORA.NetworkTypes.EndpointConnectionData)this.serviceInfo.ConnectionData).DiagName();
            this.parentCmdLevel = parentCmdLevel;
            // Must come after serviceInfo is assigned, because the level name is built from its
            // connection data.
            AddDiagnosticCommands(parentCmdLevel);
        }

        public bool IsConnected
        {
            get
            {
                return connected;
            }
        }

        public PRIRORA.AssignerService.AssignerServiceSubscriberInfo ServiceInfo
        {
            get
            {
                return serviceInfo;
            }
        }

        public void Disconnect()
        {
            // Controls are expired before the collections are cleared, because ReleaseAllControls
            // walks the list; clearing first would leave them unexpired.
            ReleaseAllControls();
            lock (syncRoot)
            {
                controlsByFunction.Clear();
                controls.Clear();
                retiredControls.Clear();
                spareIndices.Clear();
            }
            // Show and ToString both tolerate serviceInfo being null from here on.
            serviceInfo = null;
            connected = false;
            RemoveDiagnosticCommands();
        }

        public ProxyAssignerControl FindProxyControl(int controlHandle)
        {
            lock (syncRoot)
            {
                // Handle 101 becomes index 0; any handle below 101, including the expired value
                // -2, turns negative and fails the range check, as does one past the end of the
                // list.
                controlHandle -= AssignerSubscriberInfo.FirstControlHandle;
                if (controlHandle >= 0 && controlHandle < controls.Count)
                {
                    // A null slot is one freed by ExpireProxyControl and not yet handed out again.
                    if (controls[controlHandle] != null)
                    {
                        return controls[controlHandle];
                    }
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FindProxyControl: Proxy control for subscriber {0} control handle {1} is null.", new object[]{
                        this.serviceInfo.DiagName,
                        controlHandle
                    });
                    return null;
                }
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FindProxyControl: Proxy control handle for subscriber {0} is out or range at {1}.", new object[]{
                    this.serviceInfo.DiagName,
                    controlHandle
                });
                return null;
            }
        }

        public ProxyAssignerControl AcquireProxyControl(PRIRORA.NetworkTypes.FunctionId functionId, int functionHandle, out int controlHandle)
        {
            lock (syncRoot)
            {
                ProxyAssignerControl control;
                // There is at most one live control per function hash; a missing key leaves
                // control null.
                this.controlsByFunction.TryGetValue(functionId.HashU64, out control);
                if (control != null)
                {
                    // The function came back with a new handle: the old control leaves the
                    // dictionary but keeps its list slot until ExpireProxyControl finds it on the
                    // retired list by its old handle pair, and a fresh control is built below.
                    if (control.FunctionHandle != functionHandle)
                    {
                        AssignerSubscriberInfo.trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DIFFERENT FHANDLE Reconnect to existing proxy control for subscriber {0} function {1}", new object[]{
                            this.serviceInfo.DiagName,
                            functionId
                        });
                        this.controlsByFunction.Remove(functionId.HashU64);
                        this.retiredControls.Add(control);
                    }
                    else
                    {
                        // Same function and same handle, so the existing control and its handle
                        // are returned instead of allocating another.
                        control.ConnectSolutionAndDisconnectNetwork();
                        if (AssignerSubscriberInfo.trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                        {
                            AssignerSubscriberInfo.trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Reconnect to existing proxy control for subscriber {0} function {1}", new object[]{
                                this.serviceInfo.DiagName,
                                functionId
                            });
                        }
                        controlHandle = control.ControlHandle;
                        return control;
                    }
                }
                bool reusedIndex = false;
                // Freed slots are reused before the list grows. Example: with five entries and no
                // spares the handle is 5 + 101 = 106 and the control is appended at index 5; with
                // index 2 queued the handle is 103 and controls[2] is overwritten.
                if (this.spareIndices.Count == 0)
                {
                    controlHandle = this.controls.Count + AssignerSubscriberInfo.FirstControlHandle;
                }
                else
                {
                    controlHandle = this.spareIndices.Dequeue() + AssignerSubscriberInfo.FirstControlHandle;
                    reusedIndex = true;
                }
                control = new ProxyAssignerControl(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, controlHandle, functionHandle, this);
                if (reusedIndex)
                {
                    this.controls[controlHandle - AssignerSubscriberInfo.FirstControlHandle] = control;
                }
                else
                {
                    this.controls.Add(control);
                }
                // The key is absent here, either never present or removed above, so Add meets no
                // duplicate.
                this.controlsByFunction.Add(functionId.HashU64, control);
                return control;
            }
        }

        /// <summary>
        /// Accepts the dictionary entry only if both its function and control handles match the
        /// given pair, otherwise searches the retired list for that pair. The found control is
        /// released only if its list slot still refers to it: the slot is nulled, its index queued
        /// as spare, the handles sent back when the callback version is 4 or more, and the control
        /// expired.
        /// </summary>
        public void ExpireProxyControl(int controlHandle, int functionHandle, PRIRORA.NetworkTypes.FunctionId functionId)
        {
            AssignerSubscriberInfo.HandleMatch fHandleHadToSearchFor = new AssignerSubscriberInfo.HandleMatch();
            fHandleHadToSearchFor.functionHandle = functionHandle;
            fHandleHadToSearchFor.controlHandle = controlHandle;
            lock (syncRoot)
            {
                bool fromRetireList = false;
                ProxyAssignerControl control;
                controlsByFunction.TryGetValue(functionId.HashU64, out control);
                if (control != null)
                {
                    if (control.FunctionHandle == fHandleHadToSearchFor.functionHandle && control.ControlHandle == fHandleHadToSearchFor.controlHandle)
                    {
                        controlsByFunction.Remove(functionId.HashU64);
                    }
                    else
                    {
                        // A mismatched entry belongs to a newer registration of the function and
                        // is left in the dictionary.
                        control = null;
                    }
                }
                if (control == null)
                {
                    control = retiredControls.Find(fHandleHadToSearchFor.Matches);
                    if (control != null)
                    {
                        retiredControls.Remove(control);
                        fromRetireList = true;
                    }
                }
                if (control != null)
                {
                    control.ConnectSolutionAndDisconnectNetwork();
                    // The index is taken from ControlHandle before Expire resets it to -2; after
                    // Expire it would be -2 - 101 = -103.
                    if (ReferenceEquals(controls[control.ControlHandle - AssignerSubscriberInfo.FirstControlHandle], control))
                    {
                        controls[control.ControlHandle - AssignerSubscriberInfo.FirstControlHandle] = null;
                        this.spareIndices.Enqueue(control.ControlHandle - AssignerSubscriberInfo.FirstControlHandle);
                        if (serviceInfo.CallbackVersion() >= 4)
                        {
                            this.serviceInfo.BatchReturnExpiredFunctionHandle(control.FunctionHandle, control.ControlHandle);
                        }
                        control.Expire();
                    }
                    else
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.", new object[]{
                            (!fromRetireList) ? "found in dictionary" : "found in retire list",
                            this.diagName
                        });
                    }
                }
                else
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}", new object[]{
                        functionId,
                        this.diagName,
                        fHandleHadToSearchFor.controlHandle,
                        fHandleHadToSearchFor.functionHandle
                    });
                }
            }
        }

        private void ReleaseAllControls()
        {
            lock (syncRoot)
            {
                // Null slots are skipped; retired controls still hold their slots, so they are
                // expired here as well.
                foreach (ProxyAssignerControl currentCondition in controls)
                {
                    if (currentCondition != null)
                    {
                        currentCondition.ConnectSolutionAndDisconnectNetwork();
                        currentCondition.Expire();
                    }
                }
            }
        }

        /// <summary>
        /// Returns an array copied under the lock, so callers can enumerate it without holding
        /// syncRoot. Freed slots appear as null entries unless the filter removes them.
        /// </summary>
        internal PRIRORA.AssignerLib.AssignableControl[] GetControls(PRIRORA.CmdInterp.ResultOutput.Filter<PRIRORA.AssignerLib.AssignableControl> filter)
        {
            lock (syncRoot)
            {
                System.Collections.Generic.IEnumerable<PRIRORA.AssignerLib.AssignableControl> enumerable = System.Linq.Enumerable.AsEnumerable<PRIRORA.AssignerLib.AssignableControl>(this.controls);
                return (filter == null) ? System.Linq.Enumerable.ToArray<PRIRORA.AssignerLib.AssignableControl>(enumerable) : System.Linq.Enumerable.ToArray<PRIRORA.AssignerLib.AssignableControl>(filter(enumerable));
            }
        }

        private void AddDiagnosticCommands(PRIRORA.CmdInterp.CmdLevel parent)
        {
            PRIRORA.NetworkTypes.EndpointConnectionData connectionData = (PRIRORA.NetworkTypes.EndpointConnectionData)serviceInfo.ConnectionData;
            // Example: machine name "HOST" with instance id 2 gives "Sub_host_", then the short
            // type name, "_" and 2.
            string levelName = "Sub_" + connectionData.EndpointMachineName.ToLower() + "_" + PRIRORA.NetworkTypes.ComponentTypeEx.ShortEnumName(connectionData.EndpointType) + "_" + connectionData.InstanceId;
            cmdLevel = new PRIRORA.CmdInterp.CmdLevel(levelName, "Assigner subscriber diagnostics");
            this.cmdLevel.AddCmd(new PRIRORA.CmdInterp.Cmd("Show", "Show infomation on this subscriber", new PRIRORA.CmdInterp.CmdDelegate(this.ShowCmd)));
            cmdLevel.AddCmd(new NodeContextConditionInfo("LPCons", "[options] List proxy controls (case sensitive). Help for options.", null, this).Cmd);
            parent.AddCmd(this.cmdLevel);
        }

        private void RemoveDiagnosticCommands()
        {
            // Removes the level from the same parent that the constructor added it to.
            parentCmdLevel.RemoveCmd(this.cmdLevel);
        }

        private void ShowCmd()
        {
            System.Console.WriteLine("Subscriber info for {0}", diagName);
            Show(" ");
            System.Console.WriteLine();
        }

        public void Show(string preamble)
        {
            int dictionaryCount;
            int listLength;
            int occupiedCount;
            int spareCount;
            int retiredCount;
            // Counts are copied under the lock and printed after it is released, so the lock is
            // not held during console writes.
            lock (syncRoot)
            {
                dictionaryCount = controlsByFunction.Count;
                listLength = controls.Count;
                occupiedCount = System.Linq.Enumerable.Count<ProxyAssignerControl>(this.controls,
                    (ProxyAssignerControl m)
                    => m != null);
                spareCount = spareIndices.Count;
                retiredCount = retiredControls.Count;
            }
            System.Console.WriteLine("{0}Proxy control dictionary count [{1}]", preamble, dictionaryCount);
            System.Console.WriteLine("{0}Proxy control list length [{1}]", preamble, listLength);
            System.Console.WriteLine("{0}Proxy control list locations which have a control [{1}]", preamble, occupiedCount);
            System.Console.WriteLine("{0}Spare proxy control index queue length [{1}]", preamble, spareCount);
            System.Console.WriteLine("{0}Retire list length [{1}]", preamble, retiredCount);
            System.Console.WriteLine("{0}Info on AssignerServiceSubscriberInfo:", preamble);
            // After Disconnect serviceInfo is null and nothing more is printed.
            serviceInfo?.Show(preamble + "  ");
        }

        public override string ToString()
        {
            // string.Concat writes a null serviceInfo as an empty string.
            return string.Concat(new object[]
            {
                diagName,
                " Pctrls=",
                controlsByFunction.Count,
                " ServiceInfo=",
                serviceInfo
            });
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("AssignerSubscriberInfo");

        private PRIRORA.AssignerService.AssignerServiceSubscriberInfo serviceInfo;
        private readonly string diagName;
        private readonly PRIRORA.CmdInterp.CmdLevel parentCmdLevel;
        private PRIRORA.CmdInterp.CmdLevel cmdLevel;

        private readonly System.Collections.Generic.List<ProxyAssignerControl> controls = new System.Collections.Generic.List<ProxyAssignerControl>();
        /// <summary>
        /// List indices freed by expiry, handed out again in the order they were freed.
        /// </summary>
        private readonly System.Collections.Generic.Queue<int> spareIndices = new System.Collections.Generic.Queue<int>();
        private readonly System.Collections.Generic.Dictionary<ulong, ProxyAssignerControl> controlsByFunction = new System.Collections.Generic.Dictionary<ulong, ProxyAssignerControl>();
        /// <summary>
        /// Controls replaced by a new function handle for the same function; each still occupies
        /// its list slot until it is expired.
        /// </summary>
        private readonly System.Collections.Generic.List<ProxyAssignerControl> retiredControls = new System.Collections.Generic.List<ProxyAssignerControl>();
        private readonly object syncRoot = new object();
        /// <summary>
        /// Starts true and becomes false only in Disconnect; IsConnected reports it.
        /// </summary>
        private bool connected = true;

        /// <summary>
        /// Carries a handle pair into a predicate for List.Find over the retired list.
        /// </summary>
        private sealed class HandleMatch
        {

            public int functionHandle;

            public int controlHandle;

            public HandleMatch()
            {
            }

            internal bool Matches(ProxyAssignerControl control)
            {
                return control.FunctionHandle == this.functionHandle && control.ControlHandle == controlHandle;
            }
        }
    }
}
