/*
 * Tracks the proxy controls created for one assigner service subscriber and maps between function
 * IDs, control handles and list slots. GenerateStore creates or reconnects a control keyed by the
 * function ID's 64-bit hash, and gives out control handles equal to the list index plus outputID,
 * reusing freed slots from a queue before growing the list. PublishEditor turns a handle back into
 * its control, and SaveTreeNode expires a control, frees its slot and, for newer callbacks, tells
 * the subscriber. All four collections are guarded by one lock. ProcessDrive is the teardown step:
 * it detaches every control, empties the collections, drops the service subscriber and removes the
 * diagnostic commands that the constructor registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerService;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Class to hold AssignerService subscriber info for a subscriber (processes which use the assigner component library.)
    /// </summary>
    /// <remarks>
    /// This class is instantiated by the Assigner Service for each subscriber.
    /// </remarks>
    class LineEditorDatabaseEditor
    {
        /// <summary>
        /// Offset between a list index and a control handle: index 0 is handle 101 and index 2 is
        /// handle 103, so no handle below 101 maps to a slot.
        /// </summary>
        public const int outputID = 101;
        /// <summary>
        /// Static, so every instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AssignerSubscriberInfo");

        /// <summary>
        /// Slot list indexed by control handle minus outputID. Expired controls are replaced by
        /// null rather than removed, so the slots after them, and the handles already given out for
        /// those slots, stay valid.
        /// </summary>
        private readonly List<OptionsSerializerDatabaseEditor> proxyControls = new List<OptionsSerializerDatabaseEditor>();
        /// <summary>
        /// FIFO of freed slot indices. GenerateStore takes from it before it appends to
        /// proxyControls.
        /// </summary>
        private readonly Queue<int> spareIndices = new Queue<int>();
        /// <summary>
        /// Keyed by FunctionId.HashU64, with at most one live control per hash. Null is never
        /// stored as a value.
        /// </summary>
        private readonly Dictionary<ulong, OptionsSerializerDatabaseEditor /*proxy control*/> proxyDictionary =
            new Dictionary<ulong, OptionsSerializerDatabaseEditor>();
        /// <summary>
        /// Holds controls displaced when the same function ID reconnects with a different function
        /// handle. A later expiry that carries the old handles can still find them here, and their
        /// slots stay occupied until then.
        /// </summary>
        private readonly List<OptionsSerializerDatabaseEditor> retireList = new List<OptionsSerializerDatabaseEditor>();
        /// <summary>
        /// Guards proxyControls, spareIndices, proxyDictionary and retireList together.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// True from construction until ProcessDrive runs. DisconnectToolbox returns it unchanged.
        /// </summary>
        private bool connected = true;
        /// <summary>
        /// Set by the constructor and set to null by ProcessDrive.
        /// </summary>
        private AssignerServiceSubscriberInfo serviceSubscriber;
        /// <summary>
        /// Captured once, so traces and ShowSubscriber can still name the subscriber after
        /// serviceSubscriber is set to null.
        /// </summary>
        private readonly string diagName;
        private readonly CmdLevel parentCmdLevel;
        /// <summary>
        /// Created by AddCommands and detached from parentCmdLevel by RemoveCommands.
        /// </summary>
        private CmdLevel subscriberCmdLevel;
        public bool DisconnectToolbox
        {
            get { return connected; }
        }

        public AssignerServiceSubscriberInfo UncheckConnection
        {
            get { return serviceSubscriber; }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LineEditorDatabaseEditor"/> class.
        /// </summary>
        /// <param name="subscriberInfo">The <see cref="AssignerServiceSubscriberInfo"/> for this subscriber.</param>
        /// <param name="parentLevel">The command parse level to which to add the command parse tree under this subscriber</param>
        public LineEditorDatabaseEditor(AssignerServiceSubscriberInfo subscriberInfo, CmdLevel parentLevel)
        {
            serviceSubscriber = subscriberInfo;
            // The cast requires ConnectionData to be an EndpointConnectionData; any other type
            // throws InvalidCastException here.
            diagName = ((EndpointConnectionData)serviceSubscriber.ConnectionData).DiagName();
            parentCmdLevel = parentLevel;
            AddCommands(parentLevel);
        }

        /// <summary>
        /// The order matters. Controls are detached while the list can still reach them, then the
        /// collections are emptied, then the subscriber link and the commands are dropped.
        /// </summary>
        public void ProcessDrive()
        {
            // Runs before the collections are cleared, because clearing first would leave controls
            // still holding handles and a reference to this instance.
            ReleaseAllControls();

            lock (syncObject)
            {
                proxyDictionary.Clear();
                proxyControls.Clear();
                retireList.Clear();
                spareIndices.Clear();
            }

            // After this, SortPartition prints no service info and ToString shows an empty
            // ServiceInfo.
            serviceSubscriber = null; // cut off link to service subscriber
            connected = false;

            RemoveCommands();
        }

        /// <summary>
        /// Get the proxy control for the given control handle.
        /// </summary>
        public OptionsSerializerDatabaseEditor PublishEditor(int controlHandle)
        {
            lock (syncObject)
            {
                // The parameter is rebased to a list index, so the traces below report the index
                // and not the handle that was passed in. For example, handle 103 becomes index 2,
                // and handle 100 becomes -1, which is out of range.
                controlHandle -= LineEditorDatabaseEditor.outputID;
                if (controlHandle >= 0 && controlHandle < proxyControls.Count)
                {
                    // A null slot is an expired control whose index is waiting in spareIndices for
                    // reuse.
                    if (proxyControls[controlHandle] != null)
                    {
                        return proxyControls[controlHandle];
                    }
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "FindProxyControl: Proxy control for subscriber {0} control handle {1} is null.",
                        serviceSubscriber.DiagName, controlHandle);
                    return null;
                }
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "FindProxyControl: Proxy control handle for subscriber {0} is out or range at {1}.",
                    serviceSubscriber.DiagName, controlHandle);
                return null;
            }
        }

        /// <summary>
        /// Allocate a proxy display for this subscriber and function ID
        /// </summary>
        public OptionsSerializerDatabaseEditor GenerateStore(FunctionId functionId, int functionHandle, out int controlHandle)
        {
            lock (syncObject)
            {
                OptionsSerializerDatabaseEditor m;
                // When the key is absent, m is left null.
                proxyDictionary.TryGetValue(functionId.HashU64, out m);

                if (m != null)
                {
                    // A different function handle means the client reconnected the function. The
                    // old control is moved to the retire list and a new control with a new handle
                    // is created below.
                    if (m.LoadDrive != functionHandle)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "DIFFERENT FHANDLE Reconnect to existing proxy control for subscriber {0} function {1}",
                            serviceSubscriber.DiagName, functionId);
                        proxyDictionary.Remove(functionId.HashU64);
                        retireList.Add(m);
                    }
                    else
                    {
                        m.EditIcon();
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            traceSource.TraceEvent(TraceEventType.Information, 0,
                                "Reconnect to existing proxy control for subscriber {0} function {1}",
                                serviceSubscriber.DiagName, functionId);
                        }
                        // On reconnect with the same function handle, the existing control and its
                        // original control handle are returned unchanged.
                        controlHandle = m.SortControl;
                        return m; //reconnect existing proxy
                    }
                }

                bool reused = false;

                // Example: with three slots and no spares, the handle is 3 + 101 = 104 and the
                // control is appended at index 3. If index 1 is queued, the handle is 102 and slot
                // 1 is overwritten.
                if (spareIndices.Count == 0)
                {
                    controlHandle = proxyControls.Count + LineEditorDatabaseEditor.outputID;
                }
                else
                {
                    controlHandle = spareIndices.Dequeue() + LineEditorDatabaseEditor.outputID;
                    reused = true;
                }

                m = new OptionsSerializerDatabaseEditor(functionId.Name, functionId.Regularity, functionId.Regular,
                    functionId.Index, controlHandle, functionHandle, this);
                if (reused)
                {
                    proxyControls[controlHandle - LineEditorDatabaseEditor.outputID] = m;
                }
                else
                {
                    proxyControls.Add(m);
                }
                // On every path that reaches this line the key is absent, because it was missing
                // or was removed above, so Add does not throw for a duplicate.
                proxyDictionary.Add(functionId.HashU64, m);
                return m;
            }
        }

        /// <summary>
        /// Expire a proxy control by removing it from the dictionary and the list of proxy controls, queueing its index for reuse.
        /// </summary>
        public void SaveTreeNode(int controlHandle, int functionHandle, FunctionId functionId)
        {
            lock (syncObject)
            {
                // Records whether the control came from the retire list. It is only used in the
                // error trace.
                bool found = false;

                OptionsSerializerDatabaseEditor m;
                proxyDictionary.TryGetValue(functionId.HashU64, out m);
                if (m != null) // remove from proxy dictionary
                {
                    // Both handles must match. A mismatch means the dictionary entry is a newer
                    // control for the same function ID, so it is left in place.
                    if (m.LoadDrive == functionHandle && m.SortControl == controlHandle)
                    {
                        proxyDictionary.Remove(functionId.HashU64);
                    }
                    else
                    {
                        m = null;
                    }
                }
                if (m == null) // not in dictionary, try finding it in retire list with same function handle on the off chance the client sent control reset out of sequence
                {
                    // Find returns the first retired control that matches both handles.
                    m = retireList.Find(c => c.LoadDrive == functionHandle && c.SortControl == controlHandle);

                    if (m != null)
                    {
                        retireList.Remove(m);
                        found = true;
                    }
                }
                if (m != null) // found proxy
                {
                    m.EditIcon();
                    // Frees the slot only if it still holds this control, so a slot that was
                    // already freed and reused by another control is not cleared. For example,
                    // control handle 102 clears index 1 and queues 1 for reuse.
                    if (proxyControls[m.SortControl - LineEditorDatabaseEditor.outputID] == m) // remove from list and queue it for reuse
                    {
                        proxyControls[m.SortControl - LineEditorDatabaseEditor.outputID] = null;
                        spareIndices.Enqueue(m.SortControl - LineEditorDatabaseEditor.outputID);

                        if (serviceSubscriber.CallbackVersion() >= 4)
                        {
                            // Tell proxy to drop control now to save resources in proxy (older proxies will detect it when they try to send something later
                            serviceSubscriber.BatchReturnExpiredFunctionHandle(m.LoadDrive, m.SortControl);
                        }
                        // Called last because it overwrites the control's handles with -2, and the
                        // lines above still need the real handles.
                        m.UncheckBookmark();
                        return;
                    }
                    // This is reached when the control was found but its slot no longer points to
                    // it.
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.",
                        found ? "found in retire list" : "found in dictionary", diagName);
                    return;
                }
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}",
                    functionId, diagName, controlHandle, functionHandle);
            }
        }

        /// <summary>
        /// Remove all assignable functions from the proxy controls and detach the controls from this subscriber
        /// </summary>
        private void ReleaseAllControls()
        {
            // Null slots are skipped. Retired controls still occupy their slots, so they are
            // released here too.
            lock (syncObject)
            {
                foreach (OptionsSerializerDatabaseEditor proxyAssignerControl in proxyControls)
                {
                    if (proxyAssignerControl != null)
                    {
                        proxyAssignerControl.EditIcon();
                        proxyAssignerControl.UncheckBookmark();
                    }
                }
            }
        }

        /// <summary>
        /// With a null filter, all entries that pass WhereNotNull are returned. ToArray runs inside
        /// the lock, so the result is a snapshot that later list changes do not affect.
        /// </summary>
        internal PRIRORA.AssignerLib.AssignableControl[] CopyWindow(Filter<AssignableControl> filter)
        {
            lock (syncObject)
            {
                IEnumerable<AssignableControl> controls = proxyControls.WhereNotNull().AsEnumerable();

                return filter == null ? controls.ToArray() : filter(controls).ToArray();
            }
        }

        private void AddCommands(CmdLevel parentLevel)
        {
            EndpointConnectionData connectionData = (EndpointConnectionData)serviceSubscriber.ConnectionData;
            // Builds a level name such as "Sub_host1_X_3" from the lower-cased machine name, the
            // endpoint type's short name and the instance ID.
            string location = string.Concat("Sub_", connectionData.EndpointMachineName.ToLower(), "_", connectionData.EndpointType.ShortEnumName(), "_",
                connectionData.InstanceId);
            subscriberCmdLevel = new CmdLevel(location, "Assigner subscriber diagnostics");
            subscriberCmdLevel.AddCmd(new Cmd("Show", "Show information on this subscriber", ShowSubscriber));
            subscriberCmdLevel.AddCmd(new TeltanexScopeDatabaseEditor("LPCons", "[options] List proxy controls (case sensitive). Help for options.", null, this).Cmd);
            parentLevel.AddCmd(subscriberCmdLevel);
        }

        private void RemoveCommands()
        {
            parentCmdLevel.RemoveCmd(subscriberCmdLevel);
        }

        private void ShowSubscriber()
        {
            Console.WriteLine("Subscriber info for {0}", diagName);
            SortPartition(" ");
            Console.WriteLine();
        }

        /// <summary>
        /// The counts are copied under the lock and printed after it is released, so console output
        /// never holds the lock. List length minus used count normally equals the spare queue
        /// length, because a slot is set to null only when its index is queued.
        /// </summary>
        internal void SortPartition(string preamble)
        {
            int dictionaryCount, listLength, usedCount, spareCount, retireCount;

            lock (syncObject)
            {
                dictionaryCount = proxyDictionary.Count;
                listLength = proxyControls.Count;
                usedCount = proxyControls.Count(c => c != null);
                spareCount = spareIndices.Count;
                retireCount = retireList.Count;
            }

            Console.WriteLine("{0}Proxy control dictionary count [{1}]", preamble, dictionaryCount);
            Console.WriteLine("{0}Proxy control list length [{1}]", preamble, listLength);
            Console.WriteLine("{0}Proxy control list locations which have a control [{1}]", preamble, usedCount);
            Console.WriteLine("{0}Spare proxy control index queue length [{1}]", preamble, spareCount);
            Console.WriteLine("{0}Retire list length [{1}]", preamble, retireCount);
            Console.WriteLine("{0}Info on AssignerServiceSubscriberInfo:", preamble);
            // Nothing is shown once ProcessDrive has nulled serviceSubscriber.
            serviceSubscriber?.Show(preamble + "  ");
        }

        public override string ToString()
        {
            // A null serviceSubscriber is concatenated as an empty string.
            return diagName + " Pctrls=" + proxyDictionary.Count + " ServiceInfo=" +
                   serviceSubscriber;
        }
    }
}
