using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerService;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerNetworked
{
    /// <summary>
    /// A remote client has connected and this object manages the local representation and communication with it.
    /// The object is used by the DisplayClientModel to keep the proxy controls which represent the remote endpoint.
    /// <para>Works on the server thread.</para>
    /// </summary>
    public class AssignerSubscriberInfo
    {

        #region Constants
        /// <summary>
        /// To allow the control handle to be used conveniently which is an index, it starts at this offset representing subscriber. by control.
        /// This is all set up by the proxy client at the remote server.
        /// </summary>
        public const int ProxyControlHandleOffset = 101;
        #endregion

        #region Member Fields
        /// <summary>
        /// Set to null in PrepareForRemoval, so members that read it, such as ExitPackage, ToString
        /// and the trace calls, must not run after removal.
        /// </summary>
        private AssignerServiceSubscriberInfo assignerServiceSubscriberInfo;
        private readonly string diagName;
        private readonly CmdLevel topLevelCmd;
        private CmdLevel subscriberCmdLevel;
        #endregion

        #region Properties

        /// <summary>
        /// Gets whether this subscriber is allowed to send input events to the local server.
        /// </summary>
        public bool AccessAllowed => accessAllowed;

        /// <summary>
        /// Gets the AssignerServiceClientDetails object corresponding to the remote client that the local controller is connected to.
        /// Used to send messages to remote endpoint.
        /// </summary>
        public AssignerServiceSubscriberInfo ServiceSubscriberInfo => assignerServiceSubscriberInfo;
        #endregion

        /// <summary>
        /// Cleared only in PrepareForRemoval; a removed subscriber no longer accepts input.
        /// </summary>
        private bool accessAllowed = true;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerSubscriberInfo");

        #region Proxy Control Handling

        /// <summary>
        /// Indexed by control handle minus ProxyControlHandleOffset; a freed slot holds null and
        /// its index waits in spareControlIndexes.
        /// </summary>
        private readonly List<ProxyAssignerControl> assignedControls = new List<ProxyAssignerControl>();
        /// <summary>
        /// Freed list indexes, reused first-in first-out so the list does not grow while slots are
        /// free.
        /// </summary>
        private readonly Queue<int> spareControlIndexes = new Queue<int>();
        /// <summary>
        /// Keyed by FunctionId.HashU64; holds only current controls, while replaced ones move to
        /// retireList until they expire.
        /// </summary>
        private readonly Dictionary<ulong, ProxyAssignerControl> proxyControls = new Dictionary<ulong, ProxyAssignerControl>();
        /// <summary>
        /// Controls replaced because their function handle changed; they are kept so a later expiry
        /// with the old handles can still find them.
        /// </summary>
        private readonly List<ProxyAssignerControl> retireList = new List<ProxyAssignerControl>();

        /// <summary>
        /// Guards all four collections above, which must change together so that handle indexes and
        /// dictionary entries stay consistent.
        /// </summary>
        private readonly object assignedControlsLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Construct AssignerSubscriberInfo from client connection and the command tree node.
        /// </summary>
        /// <param name="assignerServiceSubscriberInfo">The new client connection</param>
        /// <param name="cmdTopLevel">The top node in the command tree to insert the diagnostic node into</param>
        public AssignerSubscriberInfo(AssignerServiceSubscriberInfo assignerServiceSubscriberInfo, CmdLevel cmdTopLevel)
        {
            this.assignerServiceSubscriberInfo = assignerServiceSubscriberInfo;
            // Stored once so diagnostics still have a name after the connection object is dropped.
            diagName = this.assignerServiceSubscriberInfo.ConnectionData.DiagName();
            topLevelCmd = cmdTopLevel;
            AddDiagnostics(cmdTopLevel);
        }
        #endregion

        #region Methods
        private void AddDiagnostics(CmdLevel cmdTopLevel)
        {
            // Get the name of the endpoint part of the Subscriber info appended to its name, hoping this is unique enough!
            string controllerHandleName = @"Sub_" + assignerServiceSubscriberInfo.ConnectionData.EndpointMachineName.ToLower() + @"_" +
                                          ComponentTypeEx.ShortEnumName(assignerServiceSubscriberInfo.ConnectionData.EndpointType) + @"_" +
                                          assignerServiceSubscriberInfo.ConnectionData.InstanceId;
            // The node name is built from machine, endpoint type and instance id, for example
            // Sub_host1_X_3, so each subscriber gets its own diagnostic node.
            subscriberCmdLevel = new CmdLevel(controllerHandleName, @"Assigner subscriber diagnostics");
            subscriberCmdLevel.AddCmd(new Cmd(@"Show", @"Show information on this subscriber", ShowInfo));
            subscriberCmdLevel.AddCmd(new PaneContext(@"LPCons", @"[options] List proxy controls (case sensitive). Help for options.", null, this).Cmd);
            cmdTopLevel.AddCmd(subscriberCmdLevel);
        }

        /// <summary>
        /// Remove the diagnostic node from the command tree.
        /// </summary>
        private void RemoveDiagnostics()
        {
            topLevelCmd.RemoveCmd(subscriberCmdLevel);
        }

        /// <summary>
        /// Stop the diagnstics, called when this subscriber is about to be destroyed.
        /// </summary>
        public void PrepareForRemoval()
        {
            // Controls are unbound before the collections are cleared, otherwise the functions
            // would keep references to expired controls.
            DeassignAllControls(); //Deassign proxy controls and assignable function(s)

            lock (assignedControlsLock)
            {
                //Tidy up the proxy controls associated with this client.
                proxyControls.Clear();
                assignedControls.Clear();
                retireList.Clear();
                spareControlIndexes.Clear();
            }
            // Done after DeassignAllControls, which needs no connection; the node is removed last.
            assignerServiceSubscriberInfo = null;
            accessAllowed = false;
            RemoveDiagnostics();
        }

        /// <summary>
        /// Find the proxy control in this object's list of assigned controls with the given handle offset.
        /// </summary>
        /// <param name="controlHandle">The control handle to find.</param>
        /// <returns>The proxy control, or null if not found.</returns>
        public ProxyAssignerControl FindProxyControl(int controlHandle)
        {
            lock (assignedControlsLock)
            {
                // Converts the handle to a list index, e.g. handle 103 is index 2.
                controlHandle -= ProxyControlHandleOffset;
                if (controlHandle < 0 || controlHandle >= assignedControls.Count)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        @"FindProxyControl: Proxy control handle for subscriber {0} is out or range at {1}.",
                        assignerServiceSubscriberInfo.DiagName, controlHandle);

                    return null;
                }

                // A null slot is a handle that has expired and not yet been reused.
                if (assignedControls[controlHandle] == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        @"FindProxyControl: Proxy control for subscriber {0} control handle {1} is null.",
                        assignerServiceSubscriberInfo.DiagName, controlHandle);
                    return null;
                }

                return assignedControls[controlHandle];
            } // Lock on assignedControls
        }

        /// <summary>
        /// Creates a new, or returns an existing, proxy function control that represents the given function in this subscriber.
        /// </summary>
        /// <param name="functionId">The function ID which may already have an assigned control in this subscriber.</param>
        /// <param name="functionHandle">The function handle sent by the subscriber to use to index functions.</param>
        /// <param name="controlHandle">Output: Set to the control handle to use to index controls.</param>
        /// <returns>The proxy control for the function.</returns>
        public ProxyAssignerControl CreateProxyControl(FunctionId functionId, int functionHandle, out int controlHandle)
        {
            // Have to assume we have lock on local server, lock on assignedControls to update.
            lock (assignedControlsLock)
            {
                // If already have this control by function Id then use it instead of making a new one, providing the function handle is unchanged.
                proxyControls.TryGetValue(functionId.HashU64, out ProxyAssignerControl result);
                // Reconnecting with the same function id reuses the control only if the function
                // handle is unchanged.
                if (result != null )
                {
                    if (result.FunctionHandle != functionHandle)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                            @"DIFFERENT FHANDLE Reconnect to existing proxy control for subscriber {0} function {1}", 
                            assignerServiceSubscriberInfo.DiagName, functionId);
                        // A changed handle means the remote side has a new function, so the old
                        // control is retired and keeps its list slot until it is expired.
                        proxyControls.Remove(functionId.HashU64);
                        retireList.Add(result); // Add to retire list!
                        result = null;
                        // Fall thru to create a new function.
                    }
                    else
                    {
                        // A reused control is unbound from any local function first, so it starts
                        // from a clean assignment state.
                        result.DeassignFunction();
                        if (trace.Switch.ShouldTrace(TraceEventType.Information))
                            trace.TraceEvent(TraceEventType.Information, 0,
                                @"Reconnect to existing proxy control for subscriber {0} function {1}",
                                assignerServiceSubscriberInfo.DiagName, functionId);
                        controlHandle = result.ControlHandle;
                        return result;
                    }
                }

                // Now we dont have an existing control we need to create a new one.
                bool reused = false;
                // Spare indexes are used first; otherwise the next handle is Count + offset, e.g.
                // 3 entries gives handle 104.
                if (spareControlIndexes.Count == 0)
                {
                    // No back fill, use new entry in list at top.
                    controlHandle = assignedControls.Count + ProxyControlHandleOffset;
                }
                else
                {
                    // Back filling, use index to reuse.
                    controlHandle = spareControlIndexes.Dequeue() + ProxyControlHandleOffset;
                    reused = true;
                }

               result = new ProxyAssignerControl(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, controlHandle, functionHandle, this);
               // A reused index points to a null slot in the list, so it is overwritten; a new one
               // extends the list.
               if (reused) // Reusing a spare index?
               {
                   // Take the controlHandle offest off the index when indexing into the list!
                   assignedControls[controlHandle -ProxyControlHandleOffset] = result;
               }
               else // Adding to top of list
               {
                   assignedControls.Add(result);
               }
               proxyControls[functionId.HashU64] = result;
               return result;
            } // Lock on assignedControls
        }

        /// <summary>
        /// Expire the proxy control in the collection with the given parameters.
        /// </summary>
        /// <param name="controlHandle">The control handle.</param>
        /// <param name="functionHandle">The function handle.</param>
        /// <param name="functionId">The function ID.</param>
        public void ExpireProxyControl(int controlHandle, int functionHandle, FunctionId functionId)
        {
            lock (assignedControlsLock)
            {
                bool foundInActive = false;

                // A control is expired only when both its function and control handles match, so a
                // stale request cannot remove a newer control for the same function id.
                proxyControls.TryGetValue(functionId.HashU64, out ProxyAssignerControl control);
                
                if(control != null)
                {
                    if (control.FunctionHandle == functionHandle && control.ControlHandle == controlHandle)
                    {
                        proxyControls.Remove(functionId.HashU64);
                    }
                    else
                    {
                        control = null;
                    }
                }

                if (control == null)
                {
                    // Looks in retireList for a control that an earlier handle change replaced.
                    control = retireList.Find(retired => retired.FunctionHandle == functionHandle && retired.ControlHandle == controlHandle);
                    if (control != null)
                    {
                        retireList.Remove(control);
                        foundInActive = true;
                    }
                }

                if (control != null)
                {
                    control.DeassignFunction();
                    // The slot must still hold this control; if it was reused, the slot is left
                    // alone and the mismatch is logged.
                    if (assignedControls[control.ControlHandle - ProxyControlHandleOffset] == control)
                    {
                        assignedControls[control.ControlHandle - ProxyControlHandleOffset] = null;
                        // The freed index becomes available to CreateProxyControl for the next
                        // control.
                        spareControlIndexes.Enqueue(control.ControlHandle - ProxyControlHandleOffset);
                        // The expiry notice is sent only to subscribers whose callback version is
                        // 4 or higher.
                        if (assignerServiceSubscriberInfo.CallbackVersion() >= 4)
                        {
                            assignerServiceSubscriberInfo.BatchReturnExpiredFunctionHandle(control.FunctionHandle, control.ControlHandle);
                        }

                        // Done last, after the unbinding and the notice have used the control's
                        // handles.
                        control.SetExpired(); //Setting client to null
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, @"ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.", foundInActive ? "found in retire list" : "found in dictionary", diagName);
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, @"ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}", functionId, diagName, controlHandle, functionHandle);
                }
            } // Lock on assignedControls
        }
         
        /// <summary>
        /// Update the stub functions to deregister with their controls.
        /// This is called when a subscriber goes away and because of that, it is best not to send messages to the subscriber
        /// or do anything that may block.
        /// </summary>
        private void DeassignAllControls()
        {
            lock (assignedControlsLock)
            {
                // Since the proxy controls will get disposed of and once assigned do bind with the functions, must remove these bindings as well.
                foreach (ProxyAssignerControl proxyControl in assignedControls)
                {
                    // Skips slots freed by expiry.
                    if (proxyControl == null) continue;
                    proxyControl.DeassignFunction();
                    proxyControl.SetExpired(); //Setting Client to NULL
                }
            } // Lock on assignedControls
        }

        /// <summary>
        /// Gets the controls assigned to this client (as a single subscriber) which are not null, and perform the given query on it.
        /// </summary>
        /// <param name="query">The query to perform on the assigned controls.</param>
        /// <returns>The result of performing the given query on the controls assigned to this subscriber.</returns>
        internal AssignableControl[] InsertEmulator(ResultOutput.Filter<AssignableControl> query)
        {
            lock (assignedControlsLock)
            {
                // Null slots are excluded so the query sees only live controls; results are copied
                // while the lock is held.
                var eligibleControls = assignedControls.WhereNotNull().AsEnumerable<AssignableControl>();
                return query == null
                    ? eligibleControls.ToArray()
                    : query(eligibleControls).ToArray();
            }
        }

        /// <summary>
        /// Show diagnostic information on this subscriber.
        /// </summary>
        private void ShowInfo()
        {

            Console.WriteLine(@"Subscriber info for {0}", diagName);
            ExitPackage(@" ");
            Console.WriteLine();
        }

        /// <summary>
        /// Display diagnostic information
        /// </summary>
        /// <param name="preamble">The intendation</param>
        internal void ExitPackage(string preamble)
        {
            // The counts are taken under the lock and printed after it is released, so console
            // output does not hold the lock.
            int proxyControlDictionaryCount, proxyControlListLength, assignedControlCount, spareControlHandleCount, retireListLength;
            lock (assignedControlsLock)
            {
                proxyControlDictionaryCount = proxyControls.Count;
                proxyControlListLength = assignedControls.Count;
                // Differs from the list length by the number of freed slots, which should match
                // the spare queue length.
                assignedControlCount = assignedControls.Count(control => control != null);
                spareControlHandleCount = spareControlIndexes.Count;
                retireListLength = retireList.Count;
            }

            Console.WriteLine(@"{0}Proxy control dictionary count [{1}]", preamble, proxyControlDictionaryCount);
            Console.WriteLine(@"{0}Proxy control list length [{1}]", preamble, proxyControlListLength);
            Console.WriteLine(@"{0}Proxy control list locations which have a control [{1}]", preamble, assignedControlCount);
            Console.WriteLine(@"{0}Spare proxy control index queue length [{1}]", preamble, spareControlHandleCount);
            Console.WriteLine(@"{0}Retire list length [{1}]", preamble, retireListLength);
            Console.WriteLine(@"{0}Info on AssignerServiceSubscriberInfo:", preamble);
            assignerServiceSubscriberInfo?.Show(preamble + @"  ");
        }
        #endregion

        /// <summary>
        /// Gets the debug identifier.
        /// </summary>
        /// <returns>The debug identifier.</returns>
        public override string ToString()
        {
            return diagName + @" Pctrls=" + proxyControls.Count + @" ServiceInfo=" + assignerServiceSubscriberInfo;
        }
    }
}
