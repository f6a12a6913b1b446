/*
 * Assigner control that keeps the most recent per-effect-type DSP usage value passed to Display
 * and raises UsageByEffectTypeChanged each time that value is stored. Prepare does nothing, so the
 * value arrives only through Display.
 */
namespace PRIRORA.ViewModel.Effects
{
    using System;
    using System.Threading;
    using AssignerLib;
    using NetworkTypes;

    public sealed class PerEffectTypeDspUsageAssignerControl
        : AssignerControl, IProvidesDspUsageByEffectType
    {
        /// <summary>
        /// Null until the first Display call, and null again after any Display whose argument is of
        /// another type.
        /// </summary>
        EffectsRackTypeDspUsageValueEventArgs usageByEffectType;

        EventHandler usageByEffectTypeChangedHandler;

        public PerEffectTypeDspUsageAssignerControl(ControlId controlId)
            : base(controlId)
        { 
        }

        public EffectsRackTypeDspUsageValueEventArgs UsageByEffectType
        {
            get { return this.usageByEffectType; }
            // Raises the change event on every assignment, even when the new value equals the old
            // one or is null.
            private set
            {
                this.usageByEffectType = value;
                this.OnUsageByEffectTypeChanged();
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            // The as cast yields null for any other ValueEventArgs type, and that null is still
            // stored and announced.
            this.UsageByEffectType = e as EffectsRackTypeDspUsageValueEventArgs;
        }

        public event EventHandler UsageByEffectTypeChanged {
            // Same compare-and-swap loop as in the slot and band view models: the combined
            // delegate is stored only if the field is unchanged since it was read; otherwise the
            // loop retries with the newer value.
            add
            {
                EventHandler eventHandler = this.usageByEffectTypeChangedHandler;
                EventHandler previous;
                do
                {
                    previous = eventHandler;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref this.usageByEffectTypeChangedHandler,
                        combined,
                        previous);
                } while (eventHandler != previous);
            }
            remove
            {
                EventHandler eventHandler = this.usageByEffectTypeChangedHandler;
                EventHandler previous;
                do
                {
                    previous = eventHandler;
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref this.usageByEffectTypeChangedHandler,
                        remaining,
                        previous);
                } while (eventHandler != previous);
            }
        }

        void OnUsageByEffectTypeChanged()
        {
            // The local copy guards against a concurrent removal between the null check and the
            // invocation.
            EventHandler eventHandler = this.usageByEffectTypeChangedHandler;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
    }
}
