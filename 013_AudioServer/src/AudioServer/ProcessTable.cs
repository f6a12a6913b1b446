/*
 * Base for controls that mirror an assigner control to the production automation side. Display and
 * Prepare record the latest value and state. When change reporting is on, they can queue the
 * control, or its push target, with the system's value pusher. Subclasses implement
 * UpdateDeployment, which DeviceTable's push loop calls. Values arriving from automation go
 * through ReplaceTeltanex, which forwards them only when applying is enabled.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.ProductionAutomation;

namespace AudioServer
{
    internal abstract class ProcessTable : AssignerControl
    {
        protected static readonly SeverityTraceSource idInitialized = new SeverityTraceSource("ProdAutoAssignerControl");
        private ValueEventArgs lastValue;
        private bool outputValid;
        private bool inputValid;
        private bool functionTouched;
        private ProcessTable pushTarget;
        private readonly bool alwaysApply;

        protected ProcessTable(ControlId id, bool alwaysApply = false) : base(id)
        {
            this.alwaysApply = alwaysApply;
            this.OutputValid = false;
            this.InputValid = false;
            this.FunctionTouched = false;
        }


        /// <summary>
        /// Subclasses read this when a push runs, so a push uses the value current at that time
        /// rather than the one present when it was queued.
        /// </summary>
        public ValueEventArgs LastValue
        {
            get { return this.lastValue; }
            private set { this.lastValue = value; }
        }


        protected bool OutputValid
        {
            get { return this.outputValid; }
            private set { this.outputValid = value; }
        }


        private bool InputValid
        {
            get { return this.inputValid; }
            set { this.inputValid = value; }
        }


        protected bool FunctionTouched
        {
            get { return this.functionTouched; }
            private set { this.functionTouched = value; }
        }


        public override void Display(ValueEventArgs e)
        {
            this.LastValue = e;
            this.QueueValuePush();
        }


        public override void Prepare(PrepareEventArgs e)
        {
            // Computed before the fields are overwritten so it compares old against new; for
            // example, going from untouched to touched yields true even if validity is unchanged.
            // A change of input validity alone does not count.
            bool stateChanged = this.OutputValid != (e.OutputValid == OutputValidity.OutputValid) || this.FunctionTouched != e.IsTouched;
            this.OutputValid = e.OutputValid == OutputValidity.OutputValid;
            this.InputValid = e.InputValid == InputValidity.InputValid;
            this.FunctionTouched = e.IsTouched;

            // Without a valid input the automation side still needs the current output, so a push
            // is queued; so is one when touch or output validity changed.
            if (!this.InputValid || stateChanged)
            {
                this.QueueValuePush();
            }
        }


        private void QueueValuePush()
        {
            if (ProdAutoSystem.TheSystem.CommsConfig.ReportChanges)
            {
                // When SplitFunction has set a target, that control is queued in place of this
                // one.
                ProdAutoSystem.TheSystem.ControlValuePusher.DisposeGroup(pushTarget ?? this);
            }
        }


        public void SplitFunction(ProcessTable target)
        {
            pushTarget = target;
        }


        public abstract void UpdateDeployment();


        protected void ReplaceTeltanex(ValueEventArgs value)
        {
            // When neither the config flag nor alwaysApply is set, the value is only traced, not
            // sent.
            var apply = ProdAutoSystem.TheSystem.Config.DisposeGroup || alwaysApply;
            if (apply)
            {
                this.Send(value);
            }

            if (idInitialized.Switch.ShouldTrace(TraceEventType.Information))
            {
                idInitialized.TraceEvent(TraceEventType.Information, 0,
                    "Received and {0} value {1} for control {2}",
                    apply ? "applied" : "discarded", value, this.Id);
            }
        }
    }
}
