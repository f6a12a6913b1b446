/*
 * Holds the effects rack slot id most recently received as a display value and announces each
 * change. Values arrive through HandleDisplay and pass through the EffectsRackSlotId setter. That
 * setter raises PropertyChanged first and then EffectsRackSlotIdChanged.
 */
using System;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects
{
    public class EffectsRackSlotIdViewModel : AssignerControlViewModel
    {
        private EffectsRackSlotIdValueEventArgs _effectsRackSlotId;
        private EventHandler _effectsRackSlotIdChanged;


        public EffectsRackSlotIdViewModel()
        {
            _effectsRackSlotId = null;
        }

        public EffectsRackSlotIdValueEventArgs EffectsRackSlotId
        {
            get { return _effectsRackSlotId; }
            set
            {
                // The static Equals handles null on either side and otherwise uses the value's own
                // Equals, so an equal id raises neither event.
                if (Equals(value, _effectsRackSlotId))
                {
                    return;
                }
                _effectsRackSlotId = value;
                OnPropertyChanged("EffectsRackSlotId");
                OnEffectsRackSlotIdChanged();
            }
        }

        protected override void HandleDisplay(ValueEventArgs e)
        {
            // Display values of any other type are ignored and leave the current id unchanged.
            var effectsRackSlotId = e as EffectsRackSlotIdValueEventArgs;
            if (effectsRackSlotId != null)
            {
                EffectsRackSlotId = effectsRackSlotId;
            }
        }


        public event EventHandler EffectsRackSlotIdChanged
        {
            add
            {
                EventHandler original = _effectsRackSlotIdChanged;
                EventHandler current;
                do
                {
                    current = original;
                    // Retries until the combined delegate replaces the exact value that was read,
                    // so concurrent subscriptions are not lost.
                    original = Interlocked.CompareExchange(ref _effectsRackSlotIdChanged, (EventHandler)Delegate.Combine(current, value), current);
                } while (original != current);
            }
            remove
            {
                EventHandler original = _effectsRackSlotIdChanged;
                EventHandler current;
                do
                {
                    current = original;
                    original = Interlocked.CompareExchange(ref _effectsRackSlotIdChanged, (EventHandler)Delegate.Remove(current, value), current);
                } while (original != current);
            }
        }

        protected virtual void OnEffectsRackSlotIdChanged()
        {
            // Copied to a local so a concurrent removal cannot empty the field between the null
            // check and the call.
            var handler = _effectsRackSlotIdChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
