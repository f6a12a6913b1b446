using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// An Assigner control that uses normal events for feedback.
    /// </summary>
    /// <seealso cref="AssignerControl"/>
    public class EventAssignerControl : AssignerControl {
        /// <inheritdoc />
        public EventAssignerControl(ControlId controlId) : base(controlId) { }

        /// <inheritdoc />
        public EventAssignerControl(string name, AssignerRegularity regularity, int regular, int index) :
            this(new ControlId(name, regularity, regular, index)) { }


        /// <summary>
        /// Triggered by Display if a Function has been assigned to this control.
        /// </summary>
        public event EventHandler<ValueEventArgs> DisplayChanged;

        /// <inheritdoc />
        public override void Display(ValueEventArgs e) {
            // Raised on every call. Only the callers through the base class check whether a
            // function is assigned.
            DisplayChanged?.Invoke(this, e);
        }
        /// <summary>
        /// triggered by Prepare if a Function has been assigned to this control.
        /// </summary>
        public event EventHandler<PrepareEventArgs> PrepareChanged;
        /// <inheritdoc />
        public override void Prepare(PrepareEventArgs e) {
            PrepareChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Triggered by DeassignFunction if a Function was previously assigned to this control.
        /// </summary>
        public event EventHandler ProcessDisconnectChanged;

        /// <inheritdoc />
        protected override void ProcessDisconnection() {
            // This overrides the hook that DeassignFunction and CloneNetwork call, so subscribers
            // hear of both.
            ProcessDisconnectChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
