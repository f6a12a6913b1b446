#region using directives
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
#endregion using directives

namespace PRIRORA.Assigner
{
    internal class MemoryAttributeGroupAttribute
    {
        /// <summary>
        /// Offset of the first proxy control handle handed out for a subscriber.
        /// </summary>
        /// <remarks>
        /// A proxy control handle is its index in the proxy control list plus this offset.
        /// </remarks>
        public const int handlerCount = 101;

        #region AssignerSubscriberInfo members

        /// <summary>
        /// Source to use for Severity diagnostic tracing.
        /// </summary>
        #region Private / protected member variables
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerSubscriberInfo");

        /// <summary>
        /// The remote subscriber service connection.
        /// </summary>
        private AssignerService.AssignerServiceSubscriberInfo serviceSubscriberInfo;

        /// <summary>
        /// True until the connection with the subscriber has been lost.
        /// </summary>
        private bool connected = true;
        #endregion Private / protected member variables

        /// <summary>
        /// Create the info for a connected subscriber and build its diagnostic commands.
        /// </summary>
        /// <param name="serviceSubscriberInfo">The remote subscriber service connection.</param>
        /// <param name="cmdParent">Parent for the diagnostic commands of this subscriber.</param>
        public MemoryAttributeGroupAttribute(AssignerService.AssignerServiceSubscriberInfo serviceSubscriberInfo, PRIRORA.CmdInterp.CmdLevel cmdParent)
        {
            this.serviceSubscriberInfo = serviceSubscriberInfo;
            diagName = ((NetworkTypes.EndpointConnectionData)this.serviceSubscriberInfo.ConnectionData).DiagName();
            this.cmdParent = cmdParent;
            BuildCommands(cmdParent);
        }

        /// <summary>
        /// True while the connection with the subscriber is valid.
        /// </summary>
        public bool ViewPath => connected;

        /// <summary>
        /// AssignerServiceSubscriberInfo being implemented.
        /// </summary>
        public AssignerService.AssignerServiceSubscriberInfo CloseFile => serviceSubscriberInfo;

        /// <summary>
        /// Called when the connection with the subscriber has been lost.
        /// </summary>
        /// <remarks>
        /// Expires all proxy controls, clears all the lists, marks the connection as invalid and removes the diagnostic commands.
        /// </remarks>
        public void UpdateBitmap()
        {
            // Controls are expired while the lists still hold them, since the expiry walks the
            // control list; clearing first would leave controls attached.
            ExpireAllControls();
            lock (accessLock)
            {
                proxyControlDictionary.Clear();
                proxyControlList.Clear();
                retireList.Clear();
                spareIndexQueue.Clear();
            }
            // After this, any method that reads the service connection through this field fails,
            // so the object is only used for its connected flag from here on.
            serviceSubscriberInfo = null;
            connected = false;

            // The command level is taken off the parent given at construction, so the diagnostic
            // commands for a lost subscriber disappear.
            RemoveCommands();
        }

        /// <summary>
        /// Get proxy control from control handle.
        /// </summary>
        /// <param name="controlHandle">Control handle.</param>
        /// <returns>Proxy control found.</returns>
        /// <remarks>
        /// All control handles for this subscriber are in the range starting at
        /// handlerCount, so we just subtract that.
        /// </remarks>
        public MenuItemContextGroupAttribute DeleteMemory(int controlHandle)
        {
            lock (accessLock)
            {
                // Handles start at the offset of 101, so handle 101 maps to list index 0; any
                // handle below 101 becomes negative and is rejected.
                controlHandle -= MemoryAttributeGroupAttribute.handlerCount;
                if ((controlHandle >= 0) && (controlHandle < proxyControlList.Count))
                {
                    if (proxyControlList[controlHandle] != null)
                    {
                        return proxyControlList[controlHandle];
                    }
                    else
                    {
                        // A null entry is a slot whose control has expired and whose index waits
                        // in the spare queue for reuse.
                        trace.TraceEvent(TraceEventType.Error, 0,
                          "FindProxyControl: Proxy control for subscriber {0} control handle {1} is null.",
                          serviceSubscriberInfo.DiagName, controlHandle);
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                      "FindProxyControl: Proxy control handle for subscriber {0} is out or range at {1}.",
                      serviceSubscriberInfo.DiagName, controlHandle);
                }
                return null;
            }
        }

        /// <summary>
        /// Maps from FunctionID to proxy control on request from the subscriber.
        /// </summary>
        /// <param name="functionId">Function identity of the remote function.</param>
        /// <param name="gotFunctionHandle">Function handle where received events will come in on.</param>
        /// <param name="suggestedFunctionHandle">
        /// Control handle of the proxy control that is returned.
        /// </param>
        /// <returns>Proxy control mapped to by the given FunctionID.</returns>
        /// <remarks>
        /// The proxy control dictionary only contains functions for which the proxy control has not been retired,
        /// so we remove it whenever we get a mapping that is requested with a different function handle and put
        /// it in the retire list.
        /// </remarks>
        public MenuItemContextGroupAttribute DisableGroup(NetworkTypes.FunctionId functionId, int gotFunctionHandle,
          out int suggestedFunctionHandle)
        {
            lock (accessLock)
            {
                MenuItemContextGroupAttribute p;
                proxyControlDictionary.TryGetValue(functionId.HashU64, out p);      // Try to find by HashU64
                if (p != null)
                {
                    // Want to throw away any original one that had the wrong function handle, but let
                    // the caller know where to put the new one.
                    if (p.DeployToolbarAndAttachConnection != gotFunctionHandle)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                          "DIFFERENT FHANDLE Reconnect to existing proxy control for subscriber {0} function {1}",
                          serviceSubscriberInfo.DiagName, functionId);
                        // The retired control stays in its list slot and keeps its handle until
                        // the subscriber expires it, so only the dictionary entry is dropped here.
                        proxyControlDictionary.Remove(functionId.HashU64);      // Wrong function handle, so retire and create a new proxy control
                        retireList.Add(p);
                    }
                    else
                    {
                        p.ExtractAssemblyAndAttachConnection();
                        if (trace.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            trace.TraceEvent(TraceEventType.Information, 0,
                              "Reconnect to existing proxy control for subscriber {0} function {1}", serviceSubscriberInfo.DiagName,
                              functionId);
                        }
                        suggestedFunctionHandle = p.DeployDockingPaneAndAttachConnection;
                        return p;
                    }
                }

                bool reclaiming = false;
                if (spareIndexQueue.Count == 0)             // Reuse an expired slot if we can
                {
                    // With no spare slots the new control goes at the end of the list, so its
                    // handle is the current count plus the offset; for example, 5 entries give
                    // handle 106.
                    suggestedFunctionHandle = proxyControlList.Count + handlerCount;
                }
                else
                {
                    // A reused slot keeps its index, so the handle is rebuilt from it; for
                    // example, dequeued index 3 gives handle 104, and the list entry at 3 is
                    // overwritten instead of appended.
                    suggestedFunctionHandle = spareIndexQueue.Dequeue() + handlerCount;
                    reclaiming = true;
                }
                // A fresh control is built even when a reclaimed slot is used, so a control
                // retired for a different function handle is never handed back with the new one.
                p = new MenuItemContextGroupAttribute(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index,
                  suggestedFunctionHandle, gotFunctionHandle, this);
                if (reclaiming)
                {
                    proxyControlList[suggestedFunctionHandle - handlerCount] = p;
                }
                else
                {
                    proxyControlList.Add(p);
                }
                // Any control under this hash was removed above, so Add cannot meet a duplicate
                // key here.
                proxyControlDictionary.Add(functionId.HashU64, p);
                return p;
            }
        }

        /// <summary>
        /// Expires the proxy control for a remote function and frees its control handle for re-use.
        /// </summary>
        /// <param name="gotControlHandle">Control handle of the proxy control.</param>
        /// <param name="gotFunctionHandle">Function Handle used by the proxy control.</param>
        /// <param name="functionId">Function we are talking about with function ID's.</param>
        public void ChangeDevice(int gotControlHandle, int gotFunctionHandle, NetworkTypes.FunctionId functionId)
        {
            var data = new HandleMatch();
            data.functionHandle = gotFunctionHandle;
            data.controlHandle = gotControlHandle;
            lock (accessLock)
            {
                bool reclaimed = false;
                MenuItemContextGroupAttribute proxyControl;
                proxyControlDictionary.TryGetValue(functionId.HashU64, out proxyControl);
                if (proxyControl != null)
                {
                    // The dictionary entry only counts when both handles match; otherwise the
                    // entry for this function is a newer mapping and is left alone, and the retire
                    // list is searched instead.
                    if ((proxyControl.DeployToolbarAndAttachConnection != data.functionHandle) ||
                        (proxyControl.DeployDockingPaneAndAttachConnection != data.controlHandle))
                    {
                        proxyControl = null;
                    }
                    else
                    {
                        proxyControlDictionary.Remove(functionId.HashU64);
                    }
                }
                if (proxyControl == null)       // Not in active dictionary, search retire list
                {
                    // Retired controls are no longer keyed by function, so they can only be found
                    // by their handle pair.
                    proxyControl = retireList.Find(data.Matches);
                    if (proxyControl != null)
                    {
                        retireList.Remove(proxyControl);
                        reclaimed = true;
                    }
                }
                if (proxyControl != null)
                {
                    // The control is detached before its handles are blanked below, because the
                    // list index comes from its control handle.
                    proxyControl.ExtractAssemblyAndAttachConnection();
                    // The slot is freed only if it still holds this exact control, so a handle
                    // whose slot was already reused cannot free another control's slot.
                    if (object.ReferenceEquals(proxyControlList[proxyControl.DeployDockingPaneAndAttachConnection - handlerCount],
                      proxyControl))
                    {
                        proxyControlList[proxyControl.DeployDockingPaneAndAttachConnection - handlerCount] = null;
                        // The index goes back on the queue only after the slot is nulled, which
                        // keeps every queued index pointing at an empty slot.
                        spareIndexQueue.Enqueue(proxyControl.DeployDockingPaneAndAttachConnection - handlerCount);
                        // Only subscribers on callback version 4 or later are told about the
                        // returned handles; older ones are not sent this call.
                        if (serviceSubscriberInfo.CallbackVersion() >= 4)
                        {
                            serviceSubscriberInfo.BatchReturnExpiredFunctionHandle(proxyControl.DeployToolbarAndAttachConnection,
                              proxyControl.DeployDockingPaneAndAttachConnection);
                        }
                        // This must come after the handle is used for the slot and the callback,
                        // because it sets both handles to -2.
                        proxyControl.SortTemplateAndAttachConnection();   // Will never be needed again.
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                          "ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.",
                          reclaimed ? "found in retire list" : "found in dictionary", diagName);
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                      "ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}",
                      functionId, diagName, data.controlHandle, data.functionHandle);
                }
            }
        }

        /// <summary>
        /// Expires all proxy controls.
        /// </summary>
        /// <remarks>This method is called when the connection with the subscriber has died.</remarks>
        private void ExpireAllControls()
        {
            lock (accessLock)
            {
                // Empty slots from expired controls are nulls in the list and are skipped.
                foreach (MenuItemContextGroupAttribute pc in proxyControlList)
                {
                    if (pc != null)
                    {
                        pc.ExtractAssemblyAndAttachConnection();
                        pc.SortTemplateAndAttachConnection();
                    }
                }
            }
        }

        /// <summary>
        /// Mostly useful for tests as it obtains a snapshot of the proxy controls that have been allocated.
        /// </summary>
        /// <param name="filter">Optional filter to apply.</param>
        /// <returns>Array of assigner controls for this subscriber.</returns>
        internal AssignerLib.AssignableControl[] SortProject(PRIRORA.CmdInterp.ResultOutput.Filter<AssignerLib.AssignableControl> filter)
        {
            lock (accessLock)
            {
                // The snapshot includes the null entries of freed slots, so a filter may get
                // nulls.
                var all = proxyControlList.AsEnumerable<AssignerLib.AssignableControl>();
                return filter == null ? all.ToArray<AssignerLib.AssignableControl>() : filter(all).ToArray<AssignerLib.AssignableControl>();
            }
        }

        #endregion AssignerSubscriberInfo members

        #region Diagnostics commands

        /// <summary>
        /// Build the command tree for just this subscriber.
        /// </summary>
        /// <param name="parent">Place to put our commands.</param>
        private void BuildCommands(PRIRORA.CmdInterp.CmdLevel parent)
        {
            // The level name is built from machine name, endpoint type and instance id, so two
            // instances on one machine get separate command levels.
            string help = "Sub_" + ((NetworkTypes.EndpointConnectionData)serviceSubscriberInfo.ConnectionData).EndpointMachineName.ToLower()
                              + "_" + NetworkTypes.ComponentTypeEx.ShortEnumName(((NetworkTypes.EndpointConnectionData)serviceSubscriberInfo.ConnectionData).EndpointType)
                              + "_" + ((NetworkTypes.EndpointConnectionData)serviceSubscriberInfo.ConnectionData).InstanceId;
            cmdLevel = new PRIRORA.CmdInterp.CmdLevel(help, "Assigner subscriber diagnostics");

            // Static members that are always here
            cmdLevel.AddCmd(new PRIRORA.CmdInterp.Cmd("Show", "Show information on this subscriber", ShowCommand));

            // Proxy control listing
            cmdLevel.AddCmd(new FormSiteGroupAttribute("LPCons", "[options] List proxy controls (case sensitive). Help for options.",
              null, this).Cmd);

            // Add all that to the one that came in
            parent.AddCmd(cmdLevel);
        }

        /// <summary>
        /// Remove all our commands from the old tree.
        /// </summary>
        private void RemoveCommands()
        {
            cmdParent.RemoveCmd(cmdLevel);
        }

        /// <summary>
        /// Local display method for the subscriber info show command.
        /// </summary>
        private void ShowCommand()
        {
            Console.WriteLine("Subscriber info for {0}", diagName);
            ConnectForm(" ");
            Console.WriteLine();
        }

        /// <summary>
        /// Display diagnostic information about the proxy controls.
        /// </summary>
        /// <param name="preamble">line header</param>
        internal void ConnectForm(string preamble)
        {
            int rootUriCount, generatorListLength, generatorListConnections, propStoreLengthLength, lockListLength;
            lock (accessLock)
            {
                // The counts are copied under the lock and printed after it, so console output
                // never holds the lock.
                rootUriCount = proxyControlDictionary.Count;
                generatorListLength = proxyControlList.Count;
                generatorListConnections = proxyControlList.Count(v => v != null);
                propStoreLengthLength = spareIndexQueue.Count;
                lockListLength = retireList.Count;
            }
            Console.WriteLine("{0}Proxy control dictionary count [{1}]", preamble, rootUriCount);
            Console.WriteLine("{0}Proxy control list length [{1}]", preamble, generatorListLength);
            Console.WriteLine("{0}Proxy control list locations which have a control [{1}]", preamble,
              generatorListConnections);
            Console.WriteLine("{0}Spare proxy control index queue length [{1}]", preamble, propStoreLengthLength);
            Console.WriteLine("{0}Retire list length [{1}]", preamble, lockListLength);

            Console.WriteLine("{0}Info on AssignerServiceSubscriberInfo:", preamble);
            serviceSubscriberInfo?.Show(preamble + "  ");
        }

        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns>String describing this instance.</returns>
        public override string ToString()
        {
            // The dictionary count is read here without the lock.
            return diagName + " Pctrls=" + proxyControlDictionary.Count + " ServiceInfo=" + serviceSubscriberInfo;
        }
        #endregion Diagnostics commands
        #region Internal members
        #region Public properties
        #region Data members
        /// <summary>
        /// List of proxy controls, indexed by control handle minus handlerCount.
        /// </summary>
        private readonly List<MenuItemContextGroupAttribute> proxyControlList = new List<MenuItemContextGroupAttribute>();

        /// <summary>
        /// Queue of free proxy control list indexes, for re-use.
        /// </summary>
        private readonly Queue<int> spareIndexQueue = new Queue<int>();

        /// <summary>
        /// Proxy control dictionary indexed with the hash of a Function Identity.
        /// </summary>
        /// <remarks>
        /// Only contains proxy controls that have not been retired.
        /// </remarks>
        private readonly Dictionary<ulong, MenuItemContextGroupAttribute> proxyControlDictionary = new Dictionary<ulong, MenuItemContextGroupAttribute>();

        /// <summary>
        /// Retire list of current but not-accessible proxy controls.
        /// </summary>
        private readonly List<MenuItemContextGroupAttribute> retireList = new List<MenuItemContextGroupAttribute>();

        /// <summary>
        /// Object used to lock all the accesses to the proxy control collections.
        /// </summary>
        private readonly object accessLock = new object();

        /// <summary>
        /// The command level holding the diagnostic commands of this subscriber.
        /// </summary>
        private PRIRORA.CmdInterp.CmdLevel cmdLevel;

        /// <summary>
        /// The parent for the diagnostic commands of this subscriber.
        /// </summary>
        private readonly PRIRORA.CmdInterp.CmdLevel cmdParent;

        /// <summary>
        /// Diagnostic name of our subscriber.
        /// </summary>
        private readonly string diagName;
        #endregion Data members
        #endregion Public properties
        #endregion Internal members

        /// <summary>
        /// Matches a proxy control by its function and control handles.
        /// </summary>
        private sealed class HandleMatch
        {
            public int functionHandle;
            public int controlHandle;

            /// <summary>
            /// Used as a predicate with List.Find, which returns the first retired control with
            /// both handles equal.
            /// </summary>
            internal bool Matches(MenuItemContextGroupAttribute proxyControl)
            {
                return (proxyControl.DeployToolbarAndAttachConnection == this.functionHandle) &&
                       proxyControl.DeployDockingPaneAndAttachConnection == controlHandle;
            }
        }
    }
}
