using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.Assigner;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// The AssignableControl class models a specific user-interface control to which a function
    /// can be assigned.  Its function is changed by the configuration system.
    /// RefreshDisplay() is the core routine provided by the base AssignableControl, and it invokes
    /// the user-defined Display() routine with the latest value of the assigned function.
    /// </summary>
    public abstract class AssignableControl {
       
        private static readonly TraceSource trace = new SeverityTraceSource("AssignableControl");
        private readonly ControlId controlId;  // provided by the subscriber when constructed
        /// <summary>
        /// Guards function. The display and prepare paths read displayDisabled without it.
        /// </summary>
        private readonly object functionLock = new object();  // lock
        private AssignableFunction function;  // null until assigned
        private bool displayDisabled = true;  // skip Displaying if this is set.

        
        public abstract void Display(ValueEventArgs e);
        public abstract void Prepare(PrepareEventArgs e);
        public abstract void DisplayMessage(MsgEventArgs m);
        public abstract void AllDisplayMessage(MsgEventArgs m);
        protected AssignableControl(string name, AssignerRegularity regularity, int regular, int index) : this(new ControlId(name, regularity, regular, index)) {}

        protected AssignableControl(ControlId controlId) {
            this.controlId = controlId;
        }
        /// <summary>
        /// The control's ID: name, regularity, regular and index.
        /// </summary>
        public ControlId Id => controlId;

        public string Name => Id.Name;

        public AssignerRegularity Regularity => Id.Regularity;

        public int Regular => Id.Regular;

        /// <summary>
        /// The index is part of the control ID, just like the regular is.
        /// </summary>
        public int Index => Id.Index;

        /// <summary>
        /// Build the control menu item.
        /// </summary>
        internal string FreeMenuItem() {
            lock (functionLock) {
                return ((function != null) ? ("    " + function + "\r\n") : "    No function assigned\n");
            }
        }


        /// <summary>
        /// Assign a new function to the control, disabling the previous one if it differs.
        /// </summary>
        /// <param name="newFunction">The function to assign to the control</param>

        internal void OpenEditor(AssignableFunction newFunction) {
            AssignableFunction current;
            // The lock is released between reading the current function and assigning the new one,
            // because DisableDialog takes the same lock and calls into the old function.
            var lockObj = functionLock;
            bool lockTaken = false;
            try {
                Monitor.Enter(lockObj, ref lockTaken);
                current = function;
            }
            finally {
                if (lockTaken) Monitor.Exit(lockObj);
            }
            if (current != newFunction) {
                DisableDialog(); // do function specific disable behaviour if function is not null
                // Displays are enabled before the new function is stored, so a display arriving in
                // that window is forwarded to the control.
                displayDisabled = false;
                lockObj = functionLock;
                lockTaken = false;
                try {
                    Monitor.Enter(lockObj, ref lockTaken);
                    function = newFunction;
                    // Runs inside the lock. A null newFunction that differs from a non-null
                    // current would throw here.
                    function.UnregisterToolbox(this);
                }
                finally {
                    if (lockTaken) Monitor.Exit(lockObj);
                }
            }
        }

        internal void PrintToolbox() {
            ProcessDisconnection();
        }

        /// <summary>
        /// Execute user-provided code for functional disable notice
        /// </summary>
        protected virtual void ProcessDisconnection() { }

        /// <summary>
        /// Called by the toolbox or when the assigner unloads a configuration to set a new configuration.
        /// </summary>

        internal void DisableDialog() {
            // The user disconnection hook runs before the lock is taken, so user code never runs
            // while functionLock is held.
            if (function != null) ProcessDisconnection();
            displayDisabled = true; // disable displays
            

            AssignableFunction oldFunction = null;
            lock (functionLock) {
                if ( function != null ) {
                    oldFunction = function;
                    // The control is detached from the old function under the lock, but
                    // ClearAssembly runs after the lock is released.
                    function.EditDomain(this);
                    function = null;
                }
            }
            oldFunction?.ClearAssembly();
        }
        /// <summary>
        /// True if the control has a function assigned to it.
        /// </summary>
        internal bool ReplacePath => function != null;

        /// <summary>
        /// Send a value to the function assigned to this control.
        /// </summary>
        /// <param name="e">Event arguments containing a value to send</param>
        public virtual void Send(ValueEventArgs e) {
            Assigner.TheAssigner.ExitAssistant();
            AssignableFunction current;
            lock (functionLock) {
                // The function is copied under the lock and called outside it, so PrintProject may
                // run on a function just replaced.
                current = function;
            }
            if (current != null) {
                current.PrintProject(this, e);
            }
            else {
                trace.TraceEvent(TraceEventType.Error, 0, "No function assigned to control {0}", this);
            }
        }
         /// <summary>
        /// Forward display event.
        /// </summary>
        internal void RegisterPartition(ValueEventArgs args) {
            // Set true by DisableDialog and false only by OpenEditor, so updates arriving between
            // detach and reassignment are dropped.
            if (!displayDisabled ) {
                long start = Stopwatch.GetTimestamp();
                Display(args);
                // CommandDesignerConditionSet instances are not timed. For other controls a
                // Display longer than 20 ms is logged as a warning.
                if (trace.Switch.ShouldTrace(TraceEventType.Warning) && !(this is CommandDesignerConditionSet)) {
                    float elapsed = StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - start);
                    if (elapsed > 20.0) trace.TraceEvent( TraceEventType.Warning, 0, "{0} took {1} to execute Display. TOO LONG!",this,elapsed);
                }
            } else {
				 trace.TraceEvent( TraceEventType.Verbose, 0, "TimedDisplay: {0} ignored a stale update.",this);
			}
        }

        /// <summary>
        /// Forward PrepareEvent.
        /// </summary>
        internal void ClonePartition(PrepareEventArgs args) {
            if (!displayDisabled) {
                var start = Stopwatch.GetTimestamp();
                Prepare(args);
                // Same 20 ms timing rule as the display path, again excluding
                // CommandDesignerConditionSet.
                if (trace.Switch.ShouldTrace(TraceEventType.Warning) && !(this is CommandDesignerConditionSet)) {
                    float elapsed = StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - start);
                    if (elapsed > 20.0) trace.TraceEvent( TraceEventType.Warning, 0, "{0} took {1} to execute Prepare. TOO LONG!",this,elapsed);
                }
            }
            else {
				 trace.TraceEvent( TraceEventType.Verbose, 0, "TimedPrepare: {0} ignored a stale update.",this);
			}
        }

        public void RefreshDisplay() {
            ValueEventArgs latest = null;

            // Get the latest value without having to hold the lock while we send the value.
            lock (functionLock) {
                // Nothing is shown if no function is assigned or it has no last value yet.
                if ( function != null ) latest = function.LastDisplayedValue;
            }

            // Now display the latest value.
            if (latest != null) {
                RegisterPartition(latest);
            }
        }

        public void ShowIdAndType(string preamble) {
            Console.WriteLine("{0}Name: \"{1}\"  Regularity: {2}  Regular: {3}  Index: {4}",preamble,Id.Name, Id.Regularity, Id.Regular, Id.Index);
            Console.WriteLine("{0}Type: {1}",preamble,GetType());
        }

        /// <inheritdoc />
        public virtual void Show(string preamble) {
            ShowIdAndType(preamble);
            // function is read here without functionLock, so this output may not match a
            // concurrent reassignment.
            if (function == null) {
                Console.WriteLine("{0}No function assigned.",preamble);
            }
            else {
                Console.WriteLine("{0}Function:",preamble);
                function.Show(preamble+"  ");
            }
        }

        /// <inheritdoc />
        public override string ToString() {
            var builder = new StringBuilder(base.ToString(), 128);
            builder.Append(" ID: ").Append(Id);
            return builder.ToString();
        }
    }

    /// <summary>
    /// A SendOnlyAssignerControl is a concrete class derived from AssignerControl.  
    /// SendOnlyAssignerControls are bound to user functions but don't process display events;
    /// prepare events only update InputValid.
    /// </summary>
    public class SendOnlyAssignerControl : AssignerControl {
        private bool inputValid = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SendOnlyAssignerControl(ControlId controlId) : base(controlId) { }
        /// <summary>
        /// Constructor.
        /// </summary>
        public SendOnlyAssignerControl(string name, AssignerRegularity regularity, int regular, int index) : this(new ControlId(name, regularity, regular, index)) { }

        /// <summary>
        /// True if the last prepare event reported valid input.
        /// </summary>
        public bool InputValid {
            get { return inputValid; }
            private set { inputValid = value; }
        }

        /// <inheritdoc />
        public override void Display(ValueEventArgs e) { }

        /// <inheritdoc />
        public override void Prepare(PrepareEventArgs e) {
            // Anything other than Valid, including unknown states, counts as invalid input.
            InputValid = e.InputValid == InputValidity.Valid;
        }

    }

    /// <summary>
    /// A CachedEventAssignerControl is a concrete class derived from EventAssignerControl.  
    /// CachedEventAssignerControls cache the content of the most recent display and prepare events.
    /// That content is immediately sent to any registration for a prepare or display event. 
    /// </summary>
    public class CachedEventAssignerControl : EventAssignerControl {
        private ValueEventArgs lastDisplayEventArgs;
        private PrepareEventArgs lastPrepareEventArgs;

        public CachedEventAssignerControl(ControlId controlId) : base(controlId) { }

        public CachedEventAssignerControl(string name, AssignerRegularity regularity, int regular, int index) : base(name,regularity,regular,index) { }

        public ValueEventArgs LastDisplayEventArgs {
            get { return lastDisplayEventArgs; }
            private set { lastDisplayEventArgs = value; }
        }

        public PrepareEventArgs LastPrepareEventArgs {
            get { return lastPrepareEventArgs; }
            private set { lastPrepareEventArgs = value; }
        }

        /// <summary>
        /// Register for prepare event given last known status.
        /// </summary>
        public void RegisterForPrepareEvent(EventHandler<PrepareEventArgs> callback) {
            PrepareChanged += callback;
            // Replays the cached event through Prepare, which caches it again and raises it to all
            // subscribers, not only the new callback.
            if ( LastPrepareEventArgs != null ) Prepare(LastPrepareEventArgs);
        }

        /// <summary>
        /// Register for display event with last known value.
        /// </summary>
        /// <param name="callback"></param>
        public void RegisterForDisplayEvent(EventHandler<ValueEventArgs> callback) {
            DisplayChanged += callback;
            // Replays the cached value through Display, so every registered handler receives it
            // again, not just the new one.
            if (LastDisplayEventArgs != null) Display(LastDisplayEventArgs);
        }

        /// <inheritdoc />
        public override void Display(ValueEventArgs e) {
            // The base handler runs first. If it throws, the cache keeps the previous value.
            base.Display(e);
            LastDisplayEventArgs = e;
        }

        /// <inheritdoc />
        public override void Prepare(PrepareEventArgs e) {
            base.Prepare(e);
            LastPrepareEventArgs = e;
        }
    }

}
