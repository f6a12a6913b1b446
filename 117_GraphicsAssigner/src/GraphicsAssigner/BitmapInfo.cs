using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigns switch controls that each select the function group shown by a control group.
    /// </summary>
    public class BitmapInfo
    {
        /// <summary>
        /// The control group resolved in the constructor; it never changes afterwards, so the
        /// assign thread reads it without a lock.
        /// </summary>
        private readonly AspectToken controlGroup;
        /// <summary>
        /// Written under switchLock by the switch handler, then copied into the pending selection
        /// by SelectGroup.
        /// </summary>
        private FunctionGroupId selectedGroup;
        /// <summary>
        /// Read and written only under selectionLock, because the switch handler writes it and the
        /// assign thread reads it.
        /// </summary>
        private Selection pendingSelection;
        /// <summary>
        /// The switch controls and the function group each one selects.
        /// </summary>
        private readonly Dictionary<EventAssignerControl, FunctionGroupId> switchGroups = new Dictionary<EventAssignerControl, FunctionGroupId>();
        /// <summary>
        /// Lock for the selected group.
        /// </summary>
        private readonly object switchLock = new object();
        /// <summary>
        /// Lock for the pending selection.
        /// </summary>
        private readonly object selectionLock = new object();
        /// <summary>
        /// Signalled when the selection has changed.
        /// </summary>
        private readonly AutoResetEvent selectionChanged = new AutoResetEvent(false);

        /// <summary>
        /// Throws ArgumentException when the control group cannot be found, before any thread
        /// starts or any switch is assigned.
        /// </summary>
        public BitmapInfo(string name, AssignerRegularity regularity, int regular, int index, Dictionary<NetworkFunctionId, FunctionGroupId> functions)
        {
            // Find the control group
            ControlGroupId e = new ControlGroupId(name, regularity, regular, index);
            // A null token means the control group does not exist, and the check below rejects it.
            this.controlGroup = Singleton<PackageQueue>.Instance.OpenVector(e);
            if (this.controlGroup == (AspectToken)null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", new object[1]
        {
          (object) e
        });
                throw new ArgumentException("SwitchedGroupAssigner: Cannot find control group " + (object)e);
            }
            // Start the thread
            Thread thread = new Thread(new ThreadStart(this.AssignThread));
            // A background thread, so the endless wait loop in AssignThread does not keep the
            // process alive at shutdown.
            thread.IsBackground = true;
            thread.Name = string.Format("SwitchedGroupAssigner {0} Assign Thread", (object)name);
            Thread assignThread = thread;
            CommandTableAspectToken.ExitXmlFile(assignThread);
            // The thread starts before the switches are registered, so it may sit waiting before
            // any selection can arrive.
            assignThread.Start();
            
            // Each function gets its own switch control, named after the function with "Control"
            // appended and using the same regularity, regular and index.
            foreach (KeyValuePair<NetworkFunctionId, FunctionGroupId> s in functions)
            {
                NetworkFunctionId networkFunctionId = s.Key;
                EventAssignerControl assignerControl = new EventAssignerControl(networkFunctionId.Name + "Control", networkFunctionId.Regularity, networkFunctionId.Regular, networkFunctionId.Index);
                // Remember which group each control selects
                this.switchGroups.Add(assignerControl, s.Value);
                // Subscribe before the switch is assigned, so a display change raised during
                // assignment still reaches OnSwitchChanged.
                assignerControl.DisplayChanged += this.OnSwitchChanged;
                Assigner.TheAssigner.AssignById(assignerControl.Id, AssignerControlLocation.Panel, networkFunctionId, networkFunctionId.Location);
            }
        }
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SwitchedGroupAssigner", true);

        /// <summary>
        /// Someone has changed the switch control
        /// </summary>
        /// <param name="sender">The control.</param>
        /// <param name="args">The control information.</param>
        private void OnSwitchChanged(object sender, ValueEventArgs args)
        {
            LedValueEventArgs e = args as LedValueEventArgs;
            if (e == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Received unsupported switch control input type: {0}", new object[1]
        {
          (object) args.GetType()
        });
            }
            else
            {
                // Only a switch turning on selects a group; turning off is ignored, so the last
                // group chosen stays selected.
                if (e.LedStatus != LedStatus.On)
                    return;
                EventAssignerControl eventAssignerControl = sender as EventAssignerControl;
                if (eventAssignerControl != null)
                {
                    FunctionGroupId functionGroupId;
                    // Relies on the control instances registered in the constructor; a sender that
                    // was never registered is logged and ignored.
                    if (this.switchGroups.TryGetValue(eventAssignerControl, out functionGroupId))
                    {
                        lock (this.switchLock)
                            this.selectedGroup = functionGroupId;
                        // Called outside switchLock, so the two locks are never held together.
                        this.SelectGroup();
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Received switch control input from unregistered control {0}", new object[1]
        {
          (object) eventAssignerControl
        });
                    }
                }
                else
                    trace.TraceEvent(TraceEventType.Error, 0, "Received switch control input from unknown control type: {0}", new object[1]
          {
            (object) sender.GetType()
          });
            }
        }

        /// <summary>
        /// Records the selected group and wakes the assign thread.
        /// </summary>
        private void SelectGroup()
        {
            lock (this.selectionLock)
                this.pendingSelection.group = this.selectedGroup;
            // AutoResetEvent merges several Set calls made before the thread wakes into a single
            // wake-up, so rapid switching applies only the latest group.
            this.selectionChanged.Set();
        }

        /// <summary>
        /// Thread that applies the selected group to the control group.
        /// </summary>
        private void AssignThread()
        {
            CommandTableAspectToken.ExitXmlFile();
            BitmapInfo.Selection selection = new BitmapInfo.Selection();
            // WaitOne with no timeout returns true each time, so this loop runs for the life of
            // the process.
            while (this.selectionChanged.WaitOne())
            {
                try
                {
                    // Copy under the lock and apply it outside, so a slow DeleteCommand never
                    // blocks the switch handler.
                    lock (this.selectionLock)
                        selection.CopyFrom(this.pendingSelection);
                    FunctionGroupId functionGroupId = selection.group;
                    // Stays null until a switch first turns on, and nothing is applied while it is
                    // null.
                    if (functionGroupId != null)
                        Singleton<PackageQueue>.Instance.DeleteCommand(this.controlGroup, functionGroupId);
                }
                catch (Exception ex)
                {
                    // Logging and continuing keeps the thread alive, so a failed apply does not
                    // stop later selections.
                    BitmapInfo.trace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        /// <summary>
        /// Holds a selected group.
        /// </summary>
        private struct Selection
        {
            /// <summary>
            /// The selected group.
            /// </summary>
            public FunctionGroupId group;
            /// <summary>
            /// Copies the selected group from another selection.
            /// </summary>
            /// <param name="other">The selection to copy.</param>
            public void CopyFrom(BitmapInfo.Selection other)
            {
                this.group = other.group;
            }
        }
    }
}
