using System;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Defines an implementation of an Input Identifier for all DSP devices' inputs.
    /// </summary>
    public abstract class CoreInput : CoreIO
    {
        /// <summary>
        /// Constructs an CoreInput
        /// </summary>
        protected CoreInput(int uId) : base(uId) { }

        /// <summary>
        /// Gets the slot this Input is routing on its connected output
        /// </summary>
        public abstract int OutputSlot { get; }

        /// <summary>
        /// Gets the default slot this Input is routing on its connected output
        /// </summary>
        public abstract int DefaultOutputSlot { get; }

        /// <summary>
        /// Connect and Disconnect call this after the slot index is stored, so OutputSlot listeners
        /// see the new connection state.
        /// </summary>
        protected override void HandleConnectionConfigurationChanged()
        {
            // Runs the base handling before raising OutputSlotChanged, so that work is done before
            // any handler sees the change.
            base.HandleConnectionConfigurationChanged();
            OnOutputSlotChanged();
        }

        /// <summary>
        /// Contains event raised when the value of OutputSlot changes
        /// </summary>
        public event EventHandler OutputSlotChanged;

        /// <summary>
        /// Called when the value of OutputSlot changes
        /// </summary>
        protected virtual void OnOutputSlotChanged()
        {
            // Raised with no data; handlers must read OutputSlot again, and nothing is raised when
            // no handler is attached.
            OutputSlotChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            // Disconnected inputs show only their UID, because ConnectedSlotIndex would read as
            // DisconnectedIndex.
            var baseString = $"CoreInput [UID: {UId}] ";

            if (!IsConnected)
                return baseString + "[DISCONNECTED]";

            return baseString + $"[conn idx: {ConnectedSlotIndex}] [out slot {OutputSlot}]";
        }
    }
}
