using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigns a control group to a control group assigner based on a switch.
    /// </summary>
    public class ProcessDictionary
    {
        /// <summary>
        /// Control for selecting the control group to assign.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SwitchedGroupAssigner", true);

        /// <summary>
        /// Available control groups and their respective switch.
        /// </summary>
        private readonly Dictionary<EventAssignerControl, FunctionGroupId> switchControlGroups = new Dictionary<EventAssignerControl, FunctionGroupId>();

        /// <summary>
        /// Server layout to actually assign to.
        /// </summary>
        private readonly AssignerGroups.ServerLayout serverLayout;

        /// <summary>
        /// Lock on currently active control group.
        /// </summary>
        private readonly object activeGroupLock = new object();

        /// <summary>
        /// Actual currently active control group.  pendingLock must be acquired to access.
        /// </summary>
        private PendingAssignment pendingAssignment;

        /// <summary>
        /// Currently active control group
        /// </summary>
        private FunctionGroupId activeControlGroup;

        /// <summary>
        /// Lock for updating control group assignment.
        /// </summary>
        private readonly object pendingLock = new object();

        /// <summary>
        /// Signals when to try to reassign control group.
        /// </summary>
        private readonly AutoResetEvent assignSignal = new AutoResetEvent(false);

        /// <summary>
        /// Creates a control switcher to switch between different control groups for a server layout
        /// </summary>
        /// <param name="name">Name of the control group to find in GroupsConfig.</param>
        /// <param name="regularity">Part of Control Group ID used to set up event switchers.</param>
        /// <param name="regular">Part of Control Group ID used to set up event switchers.</param>
        /// <param name="index">Part of Control Group ID used to set up event switchers.</param>
        /// <param name="switchGroups">
        /// Switch functions and the control group each one selects.
        /// </param>
        public ProcessDictionary(string name, AssignerRegularity regularity, int regular, int index, Dictionary<NetworkFunctionId, FunctionGroupId> switchGroups)
        {
            // Builds the id of the layout to control from the four constructor parts.
            ControlGroupId controlGroupId = new ControlGroupId(name, regularity, regular, index);

            // Find and setup server layout that we'll assign switch group to.
            this.serverLayout = Singleton<GroupSite>.Instance.ExtractProject(controlGroupId);
            // Make sure we found the group.
            if (this.serverLayout == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
                // A missing layout is logged and thrown, so no switch is wired without a target.
                throw new ArgumentException("SwitchedGroupAssigner: Cannot find control group " + controlGroupId);
            }

            // Kick off processing thread.
            var thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = string.Format("SwitchedGroupAssigner {0} Assign Thread", name),
            };
            
            // The thread is passed to ToolbarEventArgsServerLayout before it starts, matching the
            // call inside AssignThread.
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();

            // Wire up the actual switchers.
            foreach (var switcherCtrlGroup in switchGroups)
            {
                var key = switcherCtrlGroup.Key;
                // Each switch gets a control named after its function plus "Control", with the
                // function's regularity, regular and index.
                EventAssignerControl switchCtrl = new EventAssignerControl(key.Name + "Control", key.Regularity, key.Regular, key.Index);
                // The control instance is the key that OnSwitchDisplayChanged looks up from the
                // event sender. Add throws if a key repeats.
                switchControlGroups.Add(switchCtrl, switcherCtrlGroup.Value);

                // Register and enable the switcher to listen to the actual switch.
                switchCtrl.DisplayChanged += OnSwitchDisplayChanged;
                // Binds the control to the hardware switch function, so LED changes on it raise
                // DisplayChanged.
                Assigner.TheAssigner.AssignById(switchCtrl.Id, AssignerControlLocation.ServerLayout, key, key.Location);
            }
        }

        /// <summary>
        /// Caches the control group of the switch that became active and passes it to the assignment thread.
        /// </summary>
        /// <param name="sender">Switch control that changed.</param>
        /// <param name="e">LED state of the switch; only an active switch changes the control group.</param>
        private void OnSwitchDisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledVal = e as LedValueEventArgs;
            if (ledVal != null)
            {
                // Only ActiveSolid selects a group. Other LED states leave the current selection
                // unchanged.
                if (ledVal.LedStatus == LedStatus.ActiveSolid)
                {
                    EventAssignerControl switcher = sender as EventAssignerControl;
                    if (switcher != null)
                    {
                        FunctionGroupId nextCtrl;
                        // A sender that is not in the dictionary is logged and ignored.
                        if (switchControlGroups.TryGetValue(switcher, out nextCtrl))
                        {
                            // activeControlGroup is written under activeGroupLock.
                            lock (activeGroupLock)
                            {
                                activeControlGroup = nextCtrl;
                            }
                            SignalAssignment();
                        }
                        else
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "Received switch control input from unregistered control {0}", switcher);
                        }
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Received switch control input from unknown control type: {0}", sender.GetType());
                    }
                }
            }
            else
            {
                // Event args that are not LedValueEventArgs are logged and ignored.
                Log.TraceEvent(TraceEventType.Error, 0, "Received unsupported switch control input type: {0}", e.GetType());
            }
        }

        /// <summary>
        /// Sets up the switcher thread to grab the control group at next go-around.
        /// </summary>
        private void SignalAssignment()
        {
            lock (pendingLock)
            {
                // Copies the active group into the single pending slot; a later switch press
                // overwrites an unconsumed one.
                pendingAssignment.ControlGroup = activeControlGroup;
            }
            // Wakes AssignThread once. If several Set calls arrive before it waits, the newest
            // pending group wins.
            assignSignal.Set();
        }

        /// <summary>
        /// Single-slot mailbox read by AssignThread under pendingLock.
        /// </summary>
        private struct PendingAssignment
        {
            public FunctionGroupId ControlGroup;
            public void CopyFrom(PendingAssignment other)
            {
                this.ControlGroup = other.ControlGroup;
            }
        }

        /// <summary>
        /// Loads the next control group.
        /// </summary>
        private void AssignThread()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            PendingAssignment nextFix;
            nextFix = new PendingAssignment();

            // An infinite wait, so this loop lasts for the life of the background thread.
            while (assignSignal.WaitOne())
            {
                // Grab the latest control group to switch to.
                try
                {
                    lock (pendingLock)
                    {
                        // The copy is taken under the lock, and assignment happens outside it, so
                        // switch handlers are not blocked by it.
                        nextFix.CopyFrom(pendingAssignment);
                    }

                    FunctionGroupId controlGroup = nextFix.ControlGroup;
                    // Nothing is assigned until a switch has selected a group.
                    if (controlGroup != null)
                    {
                        Singleton<GroupSite>.Instance.ExtractTreeNode(serverLayout, controlGroup);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the thread keeps serving later switches.
                    Log.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
