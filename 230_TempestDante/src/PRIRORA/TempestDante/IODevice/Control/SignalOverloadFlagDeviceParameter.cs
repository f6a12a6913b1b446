/*
 * A latching bool flag that follows the meter slot published by an attached
 * MeterSlotDeviceParameter. It caches that slot's FormattedValue and uses -1 to mean no valid
 * slot. Subclasses are told through OnSlotNumberValidated and OnSlotNumberInvalidated when the
 * cache enters or leaves a valid slot. Replacing MeterSlotParameter moves the ValueUpdated
 * subscription, and every update invalidates the cache before re-reading it. Only false can be
 * requested, and that clear succeeds only if ResetLatchedOverload does.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public abstract class SignalOverloadFlagDeviceParameter : BoolDeviceParameter
    {
        /// <summary>
        /// Only -1 marks the absence of a slot; 0 and every other value count as valid.
        /// </summary>
        private const int CachedMeterSlotNumberNoValidSlotNumber = -1;

        private MeterSlotDeviceParameter meterSlotParameter;
        private int cachedMeterSlotNumber;

        protected abstract void OnSlotNumberInvalidated();
        protected abstract void OnSlotNumberValidated();
        protected abstract bool ResetLatchedOverload();

        protected SignalOverloadFlagDeviceParameter(ParameterContext context)
            : base(context)
        {
            // Starting from the sentinel means the first valid slot read fires
            // OnSlotNumberValidated.
            CachedMeterSlotNumber = CachedMeterSlotNumberNoValidSlotNumber;
        }

        public MeterSlotDeviceParameter MeterSlotParameter
        {
            get
            {
                return meterSlotParameter;
            }
            set
            {
                // Assigning the same reference again returns early, so no second ValueUpdated
                // subscription is added.
                if (meterSlotParameter == value)
                {
                    return;
                }

                if (meterSlotParameter != null)
                {
                    meterSlotParameter.ValueUpdated -= OnMeterSlotValueUpdated;
                    // Invalidating before the swap lets the subclass react while the old slot
                    // number is still cached.
                    InvalidateCachedSlotNumber();
                }

                meterSlotParameter = value;

                if (meterSlotParameter != null)
                {
                    meterSlotParameter.ValueUpdated += OnMeterSlotValueUpdated;
                }

                // With a null value this sets the sentinel without a callback; with a new
                // parameter it reads that parameter's slot.
                UpdateCachedSlotNumber();
            }
        }

        protected int CachedMeterSlotNumber
        {
            get
            {
                return cachedMeterSlotNumber;
            }

            private set
            {
                cachedMeterSlotNumber = value;
            }
        }

        protected bool SlotNumberValid
        {
            get
            {
                return CachedMeterSlotNumber != CachedMeterSlotNumberNoValidSlotNumber;
            }
        }

        private void InvalidateCachedSlotNumber()
        {
            // The notification fires only on a real transition out of a valid slot, so repeated
            // invalidations do not repeat it.
            if (CachedMeterSlotNumber == CachedMeterSlotNumberNoValidSlotNumber)
            {
                return;
            }

            // The callback runs before the reset, so CachedMeterSlotNumber still holds the
            // outgoing slot during the callback.
            OnSlotNumberInvalidated();
            CachedMeterSlotNumber = CachedMeterSlotNumberNoValidSlotNumber;
        }

        private void UpdateCachedSlotNumber()
        {
            if (meterSlotParameter != null)
            {
                var formattedValue = MeterSlotParameter.FormattedValue;
                // On an update the cache has already been invalidated. For example, a change from
                // 3 to 5 first notifies invalidation of 3 and then caches 5 and notifies
                // validation. A change to -1 stops after the invalidation.
                if (CachedMeterSlotNumber == formattedValue)
                {
                    return;
                }

                CachedMeterSlotNumber = formattedValue;

                if (CachedMeterSlotNumber != CachedMeterSlotNumberNoValidSlotNumber)
                {
                    OnSlotNumberValidated();
                }
            }
            else
            {
                CachedMeterSlotNumber = CachedMeterSlotNumberNoValidSlotNumber;
            }
        }

        private void OnMeterSlotValueUpdated(object sender, ParameterValueEventArgs<int> e)
        {
            InvalidateCachedSlotNumber();
            UpdateCachedSlotNumber();
        }

        public override bool RequestSet(bool value)
        {
            // True is refused without reaching the base; only false is forwarded.
            return !value && base.RequestSet(false);
        }

        public override bool GetCurrentNativeValue(out bool nativeValue)
        {
            // The native value is just the current formatted value, and the read always reports
            // success.
            nativeValue = FormattedValue;
            return true;
        }

        protected override bool SetValueInHost(bool formattedValue)
        {
            if (formattedValue)
            {
                return false;
            }

            // The clear is reported as accepted only when the device reset of the latch succeeds.
            return ResetLatchedOverload();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Assigning null unsubscribes from updates and fires any pending invalidation
                    // while the subclass is still intact.
                    MeterSlotParameter = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
