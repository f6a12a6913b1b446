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
    /// Tracks one subscriber's proxy controls: a list indexed by control handle minus
    /// ControlHandleOffset, a queue of freed indices for reuse, a map from function ID hash to live
    /// control, and a retire list for controls replaced by a new function handle. All three
    /// collections change only under syncRoot.
    /// </summary>
    class TheSubscriber
    {
        private AssignerServiceSubscriberInfo subscriberInfo;                  // This is the subscriber that this TheSubscriber class deals with.
        private readonly string diagName;              // Diagnostic name of service
        private readonly CmdLevel parentCmdLevel;
        private CmdLevel subscriberCmdLevel;

        /// <summary>
        /// A slot is null once its control has expired and its index sits in freeIndices, so the
        /// list never shrinks while the subscriber is valid.
        /// </summary>
        private readonly List<ProxyAssignerControl> proxyControls = new List<ProxyAssignerControl>();  // This a large list of proxy controls for this subscriber, indexed by control handle - ControlHandleOffset
        private readonly Queue<int> freeIndices = new Queue<int>();  // This is the list of control handles available for use
        private readonly Dictionary<ulong, ProxyAssignerControl> controlsByFunctionId = new Dictionary<ulong, ProxyAssignerControl>(); // For finding proxy control for assigner function id
        private readonly List<ProxyAssignerControl> retireList = new List<ProxyAssignerControl>();
        private bool isValid = true;           // Flag for if this is a valid TheSubscriber
        /// <summary>
        /// Example: handle 101 is index 0 and handle 105 is index 4. Anything below 101 maps to a
        /// negative index and is rejected by FindProxyControl.
        /// </summary>
        public const int ControlHandleOffset = 101;  // Control handles start at 101, but handle indices in the proxy list start at 0. hence offset
        private readonly object syncRoot = new object();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerSubscriberInfo");

        public TheSubscriber(AssignerServiceSubscriberInfo info, CmdLevel parentLevel)
        {
            subscriberInfo = info;
            diagName = subscriberInfo.ConnectionData.DiagName();
            parentCmdLevel = parentLevel;
            AddCommands(parentLevel);
        }

        public bool IsValid
        {
            get { return isValid; }
        }

        public AssignerServiceSubscriberInfo SubscriberInfo
        {
            get { return subscriberInfo; }
        }

        // Expire all the proxy controls, clear the lists and remove the diagnostic commands.
        public void Expire()
        {
            ExpireAllProxyControls();
            lock (syncRoot)
            {
                controlsByFunctionId.Clear();
                proxyControls.Clear();
                retireList.Clear();
                freeIndices.Clear();
            }
            subscriberInfo = null;
            isValid = false;
            RemoveCommands();
        }

        // Map a control handle to a proxy control.
        public ProxyAssignerControl FindProxyControl(int handle)
        {
            lock (syncRoot)
            {
                // The control handle ranges from ControlHandleOffset upwards.
                handle -= ControlHandleOffset;
                if (handle >= 0 && handle < proxyControls.Count)
                {
                    if (proxyControls[handle] != null)
                    {
                        return proxyControls[handle];
                    }
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "FindProxyControl: Proxy control for subscriber {0} control handle {1} is null.",
                        subscriberInfo.DiagName, handle);
                    return null;
                }
                trace.TraceEvent(TraceEventType.Error, 0,
                    "FindProxyControl: Proxy control handle for subscriber {0} is out or range at {1}.",
                    subscriberInfo.DiagName, handle);
                return null;
            }
        }

        // Map an assigner function ID to a proxy control.
        // If it does not exist then create one
        public ProxyAssignerControl FindOrCreateProxyControl(FunctionId functionId, int functionHandle, out int controlHandle)
        {
            lock (syncRoot)
            {
                ProxyAssignerControl proxyControl;
                // First check if function ID is in dictionary
                controlsByFunctionId.TryGetValue(functionId.HashU64, out proxyControl);
                if (proxyControl != null)
                {
                    if (proxyControl.FunctionHandle != functionHandle)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                            "DIFFERENT FHANDLE Reconnect to existing proxy control for subscriber {0} function {1}",
                            subscriberInfo.DiagName, functionId);
                        controlsByFunctionId.Remove(functionId.HashU64);
                        retireList.Add(proxyControl);
                    } else
                    { 
                    // Found it, so return it
                    proxyControl.SearchFileAndJoinDirectory();
#pragma warning disable 162
                    if (trace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                            "Reconnect to existing proxy control for subscriber {0} function {1}",
                            subscriberInfo.DiagName, functionId);
                    }
#pragma warning restore 162
                    controlHandle = proxyControl.ControlHandle;
                    return proxyControl;
                    }
                }
                // Freed indices are reused first-in first-out, so the handle most recently freed
                // is the last to come back. This gives stale references to an old control the
                // longest time before the handle is reused.
                var reuseIndex = false;

                // Create new proxy control
                if (freeIndices.Count == 0)
                {
                    // No index to a recently expired control, so make one on the end of the list
                    controlHandle = proxyControls.Count + ControlHandleOffset;        // Add for the offset between FHs and indexes
                }
                else
                {
                    // Use an index to a proxy control that has been deleted recently.
                    // There may be references to the old deleted control.
                    controlHandle = freeIndices.Dequeue() + ControlHandleOffset;
                    reuseIndex = true;
                }

                proxyControl =
                    new ProxyAssignerControl(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, controlHandle,
                            functionHandle, this);       // Create new
                if (reuseIndex)
                {
                    // The slot was nulled when its index was queued, so it is overwritten and not
                    // inserted, which keeps list position equal to handle minus offset.
                    proxyControls[controlHandle - ControlHandleOffset] = proxyControl; // Now the ADS list has the new proxy control in it
                }
                else
                {
                    proxyControls.Add(proxyControl);
                }

                // Dictionary.Add throws on a duplicate key. This is only reached after any
                // existing entry for this hash was returned or removed above.
                controlsByFunctionId.Add(functionId.HashU64, proxyControl); // Store proxy control in dictionary of assigner function ID to proxy control.
                return proxyControl;
            }

        }

        /// <summary>
        /// Captures both handles so List.Find can take a method group as its predicate.
        /// </summary>
        private sealed class HandleMatcher
        {  // Used only in function below.
            public int functionHandle;
            public int controlHandle;
            internal bool Matches(ProxyAssignerControl control)
            {
                return control.FunctionHandle == functionHandle &&
                        control.ControlHandle == controlHandle;
            }
        }

        // Take a proxy control out of the running. First move it from the dictionary, and if it is not
        // there then search the retire list for it.
        public void ExpireProxyControl(int controlHandle, int functionHandle, FunctionId functionId)
        {
            var matcher = new HandleMatcher();
            matcher.functionHandle = functionHandle;
            matcher.controlHandle = controlHandle;
            lock (syncRoot)
            {
                bool wasOnRetireList = false;
                // Try to find ADS in Dictionary
                ProxyAssignerControl proxyControl;
                controlsByFunctionId.TryGetValue(functionId.HashU64, out proxyControl);
                if (proxyControl != null)
                {
                    // Check it has the same assigner function and control handles
                    if (proxyControl.FunctionHandle == matcher.functionHandle
                        && proxyControl.ControlHandle == matcher.controlHandle)
                    {
                        // It has. We can remove it.
                        controlsByFunctionId.Remove(functionId.HashU64);
                    }
                    else
                    {
                        proxyControl = null;
                    }
                }

                // If ADS is not in dictionary, try to find it in retire list
                if (proxyControl == null)
                {
                    proxyControl = retireList.Find(matcher.Matches);     // Find the proxy control handle to expire it in the retire list (should only be one)
                    if (proxyControl != null)
                    {
                        retireList.Remove(proxyControl);      // And delete it.
                        wasOnRetireList = true;
                    }
                }

                if (proxyControl != null)
                {
                    proxyControl.SearchFileAndJoinDirectory();
                    // The slot is checked to still hold this exact control, because the index may
                    // already have been freed and reused by a newer control.
                    if (proxyControls[proxyControl.ControlHandle - ControlHandleOffset] == proxyControl)
                    {
                        proxyControls[proxyControl.ControlHandle - ControlHandleOffset] = null;
                        freeIndices.Enqueue(proxyControl.ControlHandle - ControlHandleOffset); // Make the control handle available for reuse.
                        // Only clients at callback version 4 or higher are told the function
                        // handle was returned.
                        if (subscriberInfo.CallbackVersion() >= 4)
                        {
                            subscriberInfo.BatchReturnExpiredFunctionHandle(proxyControl.FunctionHandle, proxyControl.ControlHandle);
                        }
                        // Runs after the batch call, because Expire overwrites both handles with
                        // ExpiredHandle.
                        proxyControl.Expire();
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.",
                            wasOnRetireList ? "found in retire list" : "found in dictionary",
                            diagName);
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}",
                        functionId, diagName, matcher.controlHandle, matcher.functionHandle);
                }
            }
        }

        private void ExpireAllProxyControls()
        {
            // Does not null slots or queue indices; Expire clears the list straight after.
            lock (syncRoot)
            {
                foreach (ProxyAssignerControl proxyControl in proxyControls)
                {
                    if (proxyControl != null)
                    {
                        proxyControl.SearchFileAndJoinDirectory();
                        proxyControl.Expire();
                    }
                }
            }
        }

        // Return the proxy controls of this subscriber satisfying a filter function
        internal AssignableControl[] GetProxyControls(Filter<AssignableControl> filter)
        {
            lock (syncRoot)
            {
                var controls = proxyControls.AsEnumerable<AssignableControl>();
                return filter == null
                    ? controls.ToArray()
                    : filter(controls).ToArray();
            }
        }

        private void AddCommands(CmdLevel parentLevel)
        {
            // Example: machine "HostA", type Assigner, instance 2 gives a name like
            // "Sub_hosta_<short type name>_2".
            var commandName = "Sub_" +
                     subscriberInfo.ConnectionData.EndpointMachineName.ToLower() + "_" +
                     subscriberInfo.ConnectionData.EndpointType.ShortEnumName() + "_" +  // Assigner, Logger, Sequence
                     subscriberInfo.ConnectionData.InstanceId;
            subscriberCmdLevel = new CmdLevel(commandName, "Assigner subscriber diagnostics");
            subscriberCmdLevel.AddCmd(new Cmd("Show", "Show infomation on this subscriber", ShowCmd));
            subscriberCmdLevel.AddCmd(new CommandSetMemoryResolver("LPCons", "[options] List proxy controls (case sensitive). Help for options.", null, this).Cmd);
            parentLevel.AddCmd(subscriberCmdLevel);
        }

        private void RemoveCommands()
        {
            parentCmdLevel.RemoveCmd(subscriberCmdLevel);
        }

        private void ShowCmd()
        {
            Console.WriteLine(@"Subscriber info for {0}", diagName);
            Show(" ");
            Console.WriteLine();
        }

        public void Show(string preamble)   // Produce diagnostic output
        {
            int dictionaryCount, listLength, activeCount, spareCount, retireCount;
            // Proxy control list
            lock (syncRoot)
            {
                dictionaryCount = controlsByFunctionId.Count;
                listLength = proxyControls.Count;
                activeCount = proxyControls.Count(f => f != null);
                spareCount = freeIndices.Count;
                retireCount = retireList.Count;
            }
            Console.WriteLine(@"{0}Proxy control dictionary count [{1}]", preamble, dictionaryCount);
            Console.WriteLine(@"{0}Proxy control list length [{1}]", preamble, listLength);
            Console.WriteLine(@"{0}Proxy control list locations which have a control [{1}]", preamble, activeCount);
            Console.WriteLine(@"{0}Spare proxy control index queue length [{1}]", preamble, spareCount);
            Console.WriteLine(@"{0}Retire list length [{1}]", preamble, retireCount);
            Console.WriteLine(@"{0}Info on AssignerServiceSubscriberInfo:", preamble);
            subscriberInfo?.Show(preamble + "  ");
        }

        public override string ToString()
        {
            // Reads the dictionary count without the lock, so the figure is only approximate while
            // other threads change it.
            return diagName + " Pctrls=" + controlsByFunctionId.Count + " ServiceInfo=" + subscriberInfo;
        }
    }
}
