using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// An Assigner control for controls which do not accept any values back from Prepare or Display. 
    /// </summary>
    public class SendOnlyAssignerControl : AssignerControl {
        /// <inheritdoc />
        public SendOnlyAssignerControl(ControlId controlId) : base(controlId) { }
        /// <inheritdoc />
        public SendOnlyAssignerControl(string name, AssignerRegularity regularity, int regular, int index) :
            this(new ControlId(name, regularity, regular, index)) {
        }

        /// <summary>
        /// whether any output has been requested
        /// </summary>
        public bool InputValid { get; private set; }

        /// <inheritdoc />
        public override void Display(ValueEventArgs e) {
            //do nothing
        }

        /// <inheritdoc />
        public override void Prepare(PrepareEventArgs e) {
            // Only input validity is stored. Output settings and displayed values are ignored.
            InputValid = e.InputValid == InputValidity.InputValid;
        }
    }
}
