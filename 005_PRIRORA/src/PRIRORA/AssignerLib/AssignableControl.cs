using PRIRORA.NetworkTypes;
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// This is the abstract class from which all controls descend. It should typically not be used except by Assigner internals.
    /// </summary>
    /// <seealso cref="AssignableFunction"/>
    public abstract class AssignableControl {
        /// <summary>
        /// Shared by every control instance; stale updates are traced at Verbose and unassigned
        /// sends at Error.
        /// </summary>
        private static readonly TraceSource myTrace = new SeverityTraceSource("AssignableControl");

        private readonly ControlId myId;

        /// <summary>
        /// Guards thisFunction. Calls into the function that may take time, such as ShowDisk and
        /// UnregisterAssembly, are made after copying the reference out of the lock.
        /// </summary>
        private readonly object lockable = new object();


        private AssignableFunction thisFunction;


        /// <summary>
        /// Starts true, so Display and Prepare updates are dropped until a function has been
        /// connected through HideXmlFile.
        /// </summary>
        private bool isExpired = true;

        /// <summary>
        /// Receives a value from the assigned function to be displayed.
        /// </summary>
        /// <param name="e">value to display</param>
        public abstract void Display(ValueEventArgs e);

        /// <summary>
        /// Displays a value, checking how long the display takes.
        /// </summary>
        /// <param name="e">value to display</param>
        protected abstract void DoTimedDisplay(ValueEventArgs e);

        /// <summary>
        /// Receives the settings of the assigned function.
        /// </summary>
        /// <param name="e">settings to prepare with</param>
        public abstract void Prepare(PrepareEventArgs e);

        /// <summary>
        /// Prepares the control, checking how long the preparation takes.
        /// </summary>
        /// <param name="e">settings to prepare with</param>
        protected abstract void DoTimedPrepare(PrepareEventArgs e);

        /// <summary>
        /// Displays a message for the user.
        /// </summary>
        /// <param name="m">message to display</param>
        public abstract void DisplayMessage(MsgEventArgs m);

        /// <summary>
        /// Displays a message meant for all controls.
        /// </summary>
        /// <param name="m">message to display</param>
        public abstract void AllDisplayMessage(MsgEventArgs m);

        /// <summary>
        /// Required constructor - explicit use to pass legend of choice, or IntuitiveIndex if you don't know where, preferably via a factory method like Assigner.CreateLegendOrLabelEventAssignerControl
        /// </summary>
        /// <param name="name">Control's name</param>
        /// <param name="regularity">Primary identifier - defines whether this control is processed as a global control, network control, aggregated control, or other</param>
        /// <param name="regular">Secondary identifier - Associates control appropriately</param>
        /// <param name="index">Used for network associated controls, where it identifies which of the multiple instances of the control should be associated a function</param>
        protected AssignableControl(string name, AssignerRegularity regularity, int regular, int index) :
            this(new ControlId(name, regularity, regular, index)) { }

        /// <summary>
        /// Required constructor - explicit use to pass legend of choice, or IntuitiveIndex if you don't know where, preferably via a factory method like Assigner.CreateLegendOrLabelEventAssignerControl
        /// </summary>
        /// <param name="controlId">Your control's Id</param>
        protected AssignableControl(ControlId controlId) {
            myId = controlId;
        }

        /// <summary>
        /// Tell the control what it's Name is. This will be used to connect controls to individual assignables.
        /// </summary>
        public ControlId Id => myId;

        /// <summary>
        /// The name of this control
        /// </summary>
        public string Name => Id.Name;

        /// <summary>
        /// Which regularity does this control an
        /// </summary>
        public AssignerRegularity Regularity => Id.Regularity;

        /// <summary>
        /// Which regular
        /// </summary>
        public int Regular => Id.Regular;

        /// <summary>
        /// Which index
        /// </summary>
        public int Index => Id.Index;


        internal string PrintEmulator() {
            lock (lockable)
                return thisFunction != null ? "    " + thisFunction.ToString() + "\r\n" : "    No function assigned\n";
        }

        /// <summary>
        /// Swaps in a new function only when it differs from the current one, so handing over the
        /// same function twice causes no disconnect or reconnect.
        /// </summary>
        internal void HideXmlFile(AssignableFunction function) {
            AssignableFunction assignableFunction;
            lock (lockable)
                assignableFunction = thisFunction;

            //disconnect the giving function.
            if (assignableFunction != function) {
                // The old function is released first, which runs ProcessDisconnection and sets
                // isExpired to true. The flag is cleared afterwards so the new function's updates
                // get through.
                DeassignFunction();

                //mark this connects as up to date with the asign
                isExpired = false;

                // Assignment and CopyReference happen under one lock, so no other thread sees the
                // new function before it holds a reference to this control. A null function would
                // throw here, since CopyReference is called on it.
                lock (lockable) {
                    //connect the recieving function
                    thisFunction = function;


                    //iif needed to enable certain controls once a function is connected or disabled. 
                    thisFunction.UnregisterToolbox(this);
                }

            }
        }

        /// <summary>
        /// Runs only the control's disconnection hook. The assigned function is kept.
        /// </summary>
        internal void CloneNetwork() {
            ProcessDisconnection();
        }

        /// <summary>
        /// Called during Deassigning to give the control a say in whether its functions should be re-presented to the Manager or whether, for instance, it should just revert it's FlashIndicators
        /// </summary>
        /// <seealso cref="UserControlAssignable"/>
        protected virtual void ProcessDisconnection() { }

        /// <summary>
        /// Deassign the function
        /// </summary>
        protected void DeassignFunction() {
            // This is read outside the lock, so the hook runs only when a function looked assigned
            // at the time of the check.
            if (thisFunction != null) {
                ProcessDisconnection();
            }

            // Set before the function is cleared, so any Display or Prepare arriving during the
            // teardown is dropped as stale.
            isExpired = true;

            AssignableFunction assignableFunction = null;
            lock (lockable)
                if (thisFunction != null) {
                    assignableFunction = thisFunction;
                    // GenerateConfig runs while the lock is held. ShowDisk runs after the lock is
                    // released, on the copied reference.
                    thisFunction.EditDomain(this);
                    thisFunction = null;
                }

            assignableFunction?.ClearAssembly();
        }




        /// <summary>
        /// Whether any function is currently assigned
        /// </summary>
        public bool FunctionAssigned => thisFunction != null;

        /// <summary>
        /// A central function for all derived classes to use to enable central DebugOutput in Assigner
        /// </summary>
        /// <param name="e">ValueEventArgs to Send</param>
        public virtual void Send(ValueEventArgs e) {
            // Only real user input is reported to the Assigner. Input raised by code skips this
            // step.
            if (!e.IsProgrammaticInput)
                Assigner.TheAssigner.RebuildAspect("CONTROL: " + Name);

            // This local copy shadows the field, so the null check and the call below use one
            // consistent reference even if a deassign happens at the same time.
            AssignableFunction thisFunction;
            lock (lockable)
                thisFunction = this.thisFunction;


            if (thisFunction != null)
                thisFunction.PrintProject(this, e);
            else
                myTrace.TraceEvent(TraceEventType.Error, 0, "No function assigned to control {0}", this);
        }

        /// <summary>
        /// Every function-driven display goes through here, so updates that arrive while no
        /// function is connected are dropped.
        /// </summary>
        internal void ReduceEditor(ValueEventArgs e) {
            if (!isExpired) {
                DoTimedDisplay(e);
            } else myTrace.TraceEvent(TraceEventType.Verbose, 0, "TimedDisplay: {0} ignored a stale update.", this);
        }


        internal void SortSymbol(PrepareEventArgs e) {
            if (!isExpired) {
                DoTimedPrepare(e);
            } else myTrace.TraceEvent(TraceEventType.Verbose, 0, "TimedPrepare: {0} ignored a stale update.", this);
        }

        /// <summary>
        /// If a function is currently assigned then it will be redisplayed. Otherwise nothing happens.
        /// </summary>
        public void RefreshDisplay() {
            // The cached value is read under the lock, but it is displayed outside the lock.
            ValueEventArgs lastDisplayedValue = null;
            lock (lockable) {
                if (thisFunction != null)
                    lastDisplayedValue = thisFunction.LastDisplayedValue;
            }

            if (lastDisplayedValue != null)
                ReduceEditor(lastDisplayedValue);
        }

        /// <summary>
        /// Shows name, regularity, regular, index and type
        /// </summary>
        /// <param name="preamble"></param>
        public void ShowIdAndType(string preamble) {
            Console.WriteLine("{0}Name: \"{1}\"  Regularity: {2}  Regular: {3}  Index: {4}", preamble, Id.Name, Id.Regularity, Id.Regular, Id.Index);
            Console.WriteLine("{0}Type: {1}", preamble, GetType());
        }

        /// <summary>
        /// Provides information about this control
        /// </summary>
        /// <param name="preamble">A string that will be printed at the beginning of each newline</param>
        public virtual void Show(string preamble) {
            ShowIdAndType(preamble);

            // The field is copied under the lock, so the check and the call below use one
            // consistent reference even if a deassign happens at the same time.
            AssignableFunction thisFunction;
            lock (lockable)
                thisFunction = this.thisFunction;
            if (thisFunction == null) {
                Console.WriteLine("{0}No function assigned.", preamble);
                return;
            }

            Console.WriteLine("{0}Function:", preamble);
            thisFunction.Show(preamble + "  ");
        }

        /// <inheritdoc />
        public override string ToString() {
            // The capacity of 128 is only a starting size. The builder grows if the type name and
            // Id are longer.
            StringBuilder sb = new StringBuilder(base.ToString(), 128);
            sb.Append(" ID: ").Append(Id);
            return sb.ToString();
        }
    }
}
