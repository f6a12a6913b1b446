using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// An Assigner control for values that only change infrequently
    /// </summary>
    /// <seealso cref="SendOnlyAssignerControl"/>
    public class CachedEventAssignerControl : EventAssignerControl {
        /// <inheritdoc />
        public CachedEventAssignerControl(ControlId controlId) : base(controlId) { }
        /// <inheritdoc />
        public CachedEventAssignerControl(string name, AssignerRegularity regularity, int regular, int index) : base(
                name, regularity,
                regular, index) {
        }

        /// <summary>
        /// Whenever a Function is assigned to this control, it will receive the last value sent through Display
        /// </summary>
        public ValueEventArgs LastDisplayEventArgs { get; private set; }


        /// <summary>
        /// Whenever a Function is assigned to this control, it will receive the last value sent through Prepare.
        /// </summary>
        public PrepareEventArgs LastPrepareEventArgs { get; private set; }
        /// <summary>
        /// provides a delegate to receive prepare events.
        /// </summary>
        /// <param name="callback">delegate</param>
        public void RegisterForPrepareEvent(EventHandler<PrepareEventArgs> callback) {
            // A new subscriber immediately gets the cached prepare. Because Prepare is called
            // again, every existing subscriber is notified too, and the cache is re-stored.
            PrepareChanged += callback;
            if (LastPrepareEventArgs != null)
                Prepare(LastPrepareEventArgs);
        }
        /// <summary>
        /// provides a delegate to receive display events
        /// </summary>
        /// <param name="callback">delegate</param>
        public void RegisterForDisplayEvent(EventHandler<ValueEventArgs> callback) {
            // Same as above: all DisplayChanged subscribers get the cached value again, not only
            // the new callback.
            DisplayChanged += callback;
            if (LastDisplayEventArgs != null)
                Display(LastDisplayEventArgs);
        }

        /// <inheritdoc />
        public override void Display(ValueEventArgs e) {
            // The cache is updated after the event, so handlers still see the previous value in
            // LastDisplayEventArgs.
            base.Display(e);
            LastDisplayEventArgs = e;
        }

        /// <inheritdoc />
        public override void Prepare(PrepareEventArgs e) {
            base.Prepare(e);
            LastPrepareEventArgs = e;
        }
    }

    /// <summary>
    /// An Assigner control that only forwards DisplayEvents when a Prepare event has requested an appropriate output.
    /// </summary>
    public class DisplayIfValidEventAssignerControl : EventAssignerControl {
        /// <inheritdoc />
        public DisplayIfValidEventAssignerControl(ControlId controlId) : base(controlId) { }

        /// <inheritdoc />
        public DisplayIfValidEventAssignerControl(string name, AssignerRegularity regularity, int regular, int index) :
            this(new ControlId(name, regularity, regular, index)) {
        }

        /// <summary>
        /// False until a Prepare with Valid output arrives, so display values received before then
        /// are not forwarded.
        /// </summary>
        private bool okToDisplay;
        private ValueEventArgs lastValidDisplayValue;

        /// <summary>
        /// Contains the last to be displayed through because we had a valid setting. This is cleared when OutputValid from Prepare is not valid.
        /// </summary>
        public ValueEventArgs LastValidDisplayValue => lastValidDisplayValue;

        /// <summary>
        /// Raised like DisplayChanged when both conditions are met: a recent input value and recent OutputValid=true Prepare.
        /// </summary>
        public event EventHandler<ValueEventArgs> DisplayIfValidChanged;

        /// <inheritdoc />
        public override void Prepare(PrepareEventArgs e) {
            base.Prepare(e);

            //decide if we will forward on our display messages
            okToDisplay = e.OutputValid == OutputValidity.OutputValid;

            // Raising with null clears LastValidDisplayValue and tells listeners the output went
            // invalid. Handlers must accept a null argument.
            if (!okToDisplay)
                RaiseMyEvent(null);
        }

        /// <inheritdoc />
        public override void Display(ValueEventArgs e) {
            base.Display(e);

            if (okToDisplay)
                RaiseMyEvent(e);
        }

        private void RaiseMyEvent(ValueEventArgs e) {
            lastValidDisplayValue = e;

            DisplayIfValidChanged?.Invoke(this, e);
        }
    }
}
