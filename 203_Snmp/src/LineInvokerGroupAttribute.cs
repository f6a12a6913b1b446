using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// A configuration object for reset attributes.
    /// </summary>
    internal sealed class LineInvokerGroupAttribute : ScalarObject
    {
        /// <summary>
        /// Reset states served to SNMP as Integer32: 1 none, 2 requested, 3 ongoing.
        /// </summary>
        private const int ResetNone = 1;
        private const int ResetRequested = 2;
        private const int ResetOngoing = 3;

        private int resetStatus = ResetNone;

        public LineInvokerGroupAttribute(ControlId controlId, string oid)
            : base(new ObjectIdentifier(oid))
        {
            // The control is kept only through this subscription; this object's state changes only
            // when the control raises the event.
            new EventAssignerControl(controlId).DisplayChanged += OnDisplayChanged;
        }

        /// <summary>
        /// Respond to changes in the Led signal and update the Snmp agent.
        /// </summary>
        /// <param name="sender">The assigner control in question.</param>
        /// <param name="e">The event args for the change.</param>
        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            // Any change that is not an LED change clears the state to none.
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                this.resetStatus = ResetNone;
                return;
            }

            // For a port, a steady LED on means the reset is ongoing; LED off means none, and every
            // other LED status reads as requested.
            this.resetStatus = ledValueEventArgs.LedStatus == LedStatus.On ? ResetOngoing
                : ledValueEventArgs.LedStatus == LedStatus.Off ? ResetNone : ResetRequested;
        }

        public override ISnmpData Data
        {
            get { return new Integer32(resetStatus); }
            // The object is read-only over SNMP; any SET is refused with an access failure.
            set { throw new AccessFailureException(); }
        }
    }
}
