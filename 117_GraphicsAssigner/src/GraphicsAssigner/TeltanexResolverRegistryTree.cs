/*
 * Turns presses on a set of switch controls into menu navigation for one control group. The
 * constructor finds the group, starts a background assignment thread, and registers one control
 * for each entry in the supplied map. When a registered control reports its LED as On, its mapped
 * function id becomes the selection and is handed to the thread through a lock-guarded pending
 * value and an auto-reset event. The thread wakes, copies the latest pending value and asks the
 * menu service to navigate the group there, so the navigation call runs off the input path.
 */
namespace GraphicsAssigner
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Threading;

    using AssignerGroups;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    using Utils;

    /// <summary>
    /// The switched group assigner.
    /// </summary>
    public class TeltanexResolverRegistryTree
    {
        /// <summary>
        /// The _control group.
        /// </summary>
        private readonly RegistryTree controlGroup;

        /// <summary>
        /// The _selected function id.
        /// </summary>
        private FunctionGroupId selectedFunctionId;

        /// <summary>
        /// The _function.
        /// </summary>
        private Function pendingFunction;

        /// <summary>
        /// The _control functions.
        /// </summary>
        private readonly Dictionary<EventAssignerControl, FunctionGroupId> controlFunctions =
            new Dictionary<EventAssignerControl, FunctionGroupId>();

        /// <summary>
        /// The _lock object.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// The _function lock object.
        /// </summary>
        private readonly object functionLockObject = new object();

        /// <summary>
        /// The _assignment event.
        /// </summary>
        private readonly AutoResetEvent assignmentEvent = new AutoResetEvent(false);

        /// <summary>
        /// Initializes a new instance of the <see cref="TeltanexResolverRegistryTree"/> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="regularity">
        /// The regularity.
        /// </param>
        /// <param name="regular">
        /// The regular.
        /// </param>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="functions">
        /// The functions.
        /// </param>
        public TeltanexResolverRegistryTree(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            Dictionary<NetworkFunctionId, FunctionGroupId> functions)
        {
            // The same four arguments identify the group; a lookup that finds nothing returns null
            // and is handled just below.
            var controlGroupId = new ControlGroupId(name, regularity, regular, index);

            this.controlGroup = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(controlGroupId);

            // The error is traced and then thrown before any thread is started or any control is
            // registered, so a failed lookup leaves no half-built instance.
            if (this.controlGroup == null)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Cannot find control group {0}",
                    controlGroupId);

                throw new ArgumentException("SwitchedGroupAssigner: Cannot find control group " + controlGroupId);
            }

            // The thread starts before any control exists, but it blocks on assignmentEvent until
            // the first selection. Being a background thread, it does not keep the process alive.
            var assignThread = new Thread(this.AssignThreadFunction) { IsBackground = true, Name = string.Format("SwitchedGroupAssigner {0} Assign Thread", name) };
            StoreEventArgsStubLoader.QuoteOptions(assignThread);
            assignThread.Start();

            foreach (var function in functions)
            {
                NetworkFunctionId networkFunctionId = function.Key;

                // Each control is named after its network function with "Control" appended, so a
                // function named "Mute" gives a control named "MuteControl".
                EventAssignerControl control = new EventAssignerControl(
                    networkFunctionId.Name + "Control",
                    networkFunctionId.Regularity,
                    networkFunctionId.Regular,
                    networkFunctionId.Index);

                // HandleValueChanged uses this map to turn the sending control back into the
                // function group it selects.
                this.controlFunctions.Add(control, function.Value);

                control.DisplayChanged += this.HandleValueChanged;

                Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.ParentGroup, networkFunctionId, networkFunctionId.Location);
            }
        }

        /// <summary>
        /// The _trace.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SwitchedGroupAssigner");

        /// <summary>
        /// The on value changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void HandleValueChanged(object sender, ValueEventArgs args)
        {
            var e = args as LedValueEventArgs;

            if (e != null)
            {
                // Only the On status changes the selection. Any other LED status is ignored
                // without tracing, so the current selection is kept.
                if (e.LedStatus == LedStatus.On)
                {
                    EventAssignerControl senderControl = sender as EventAssignerControl;

                    if (senderControl != null)
                    {
                        FunctionGroupId function;

                        if (this.controlFunctions.TryGetValue(senderControl, out function))
                        {
                            lock (this.lockObject)
                            {
                                this.selectedFunctionId = function;
                            }

                            // The hand-off happens after lockObject is released.
                            // RaiseFunctionIdChanged takes only functionLockObject.
                            this.RaiseFunctionIdChanged();
                        }
                        else
                        {
                            trace.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Received switch control input from unregistered control {0}",
                                senderControl);
                        }
                    }
                    else
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Received switch control input from unknown control type: {0}",
                            sender.GetType());
                    }
                }
            }
            else
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Received unsupported switch control input type: {0}",
                    args.GetType());
            }
        }
        
        /// <summary>
        /// The raise function id changed.
        /// </summary>
        private void RaiseFunctionIdChanged()
        {
            lock (this.functionLockObject)
            {
                this.pendingFunction.SelectedFunctionId = this.selectedFunctionId;
            }

            // An auto-reset event does not count signals. Several selections made before the
            // thread wakes give one wake-up, and the thread reads only the newest pending id. For
            // example, pressing A and then B in quick succession may navigate only to B.
            this.assignmentEvent.Set();
        }

        /// <summary>
        /// The assign thread function.
        /// </summary>
        private void AssignThreadFunction()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            Function function = new Function();

            // WaitOne without a timeout returns true on each wake, so the loop runs for the life
            // of the process.
            while (this.assignmentEvent.WaitOne())
            {
                try
                {
                    lock (this.functionLockObject)
                    {
                        // The copy is taken under the same lock the writer uses, so the id read is
                        // a whole assignment. Navigation then runs outside the lock, so a slow
                        // navigation does not hold up new input.
                        function.Copy(this.pendingFunction);
                    }

                    var context = function.SelectedFunctionId;

                    // A null id means nothing has been selected yet, so there is no navigation.
                    if (context != null)
                    {
                        Singleton<MenuService>.Instance.NavigateDomainAndTestStream(this.controlGroup, context);
                    }
                }
                catch (Exception e)
                {
                    // Catching here keeps the thread alive after a failed navigation. The next
                    // signal tries again with whatever id is pending then.
                    trace.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// The function.
        /// </summary>
        private struct Function
        {
            /// <summary>
            /// The _selected function id.
            /// </summary>
            public FunctionGroupId SelectedFunctionId;

            /// <summary>
            /// The copy.
            /// </summary>
            /// <param name="function">
            /// The function.
            /// </param>
            public void Copy(Function function)
            {
                // Function is a struct, so this copies only the reference to the id and leaves the
                // pending slot free for the writer.
                this.SelectedFunctionId = function.SelectedFunctionId;
            }
        }
    }
}
