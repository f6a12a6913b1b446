/*
 * Extends the redundancy-enabled function for components in the Main position so that it raises
 * UpdatedHardware after every hardware update. The event is stored in a private delegate field.
 * Its add and remove accessors update that field with a compare-and-swap retry loop instead of a
 * lock. Raising the event copies the field first, so subscribers see the event after the base
 * class has finished its work.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
    /// <summary>
    /// Implementation of the Redundancy_Enabled_State generic function for ports and DSP cores which are both placed in Main position.
    /// </summary>
    public sealed class MainRedundancyEnabledStateFunction : RedundancyEnabledStateFunction
    {
        /// <summary>
        /// This is the backing delegate for UpdatedHardware; it is null while there are no
        /// subscribers.
        /// </summary>
        private EventHandler has_redundancy_changed_fired_earlier;

        public MainRedundancyEnabledStateFunction(FunctionId functionId, IHasConfigurableHardwareRedundancy redundantComponent)
            : base(functionId, redundantComponent)
        {
        }

        protected override void UpdateHardware()
        {
            // The base runs first, so the event fires after it even when the base returns early
            // because redundancy is read-only.
            base.UpdateHardware();
            OnUpdatedHardware();
        }

        /// <summary>
        /// Event to indicate the hardware was updated.
        /// </summary>
        public event EventHandler UpdatedHardware
        {
            add
            {
                EventHandler initial;
                EventHandler @new;
                // The loop reads the current delegate, builds the combined one, and stores it only
                // if the field is still unchanged. If another thread changed the field in between,
                // the loop retries with the fresh value.
                do
                {
                    initial = has_redundancy_changed_fired_earlier;
                    @new = (EventHandler) Delegate.Combine(initial, value);
                }
                while (initial !=
                       System.Threading.Interlocked.CompareExchange(ref has_redundancy_changed_fired_earlier, @new, initial));
            }
            remove
            {
                EventHandler initial;
                EventHandler @new;
                do
                {
                    initial = has_redundancy_changed_fired_earlier;
                    @new = (EventHandler) Delegate.Remove(initial, value);
                }
                while (initial !=
                       System.Threading.Interlocked.CompareExchange(ref has_redundancy_changed_fired_earlier, @new, initial));
            }
        }

        private void OnUpdatedHardware()
        {
            // Copying to a local means a concurrent removal cannot null the field between the
            // check and the call.
            var handler = has_redundancy_changed_fired_earlier;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
