/*
 * Joins a SignalOverloadListenerRegistry when its base class validates the meter slot number and
 * leaves it when the slot is invalidated, so it only receives notifications while it has a usable
 * slot. When the registry reports an overload, HandleOverload sets the flag to true through the
 * base class. Resetting a latched overload is delegated to an optional callback set from outside,
 * and without one the reset reports failure. Dispose clears the callback and deregisters before
 * the base class cleans up.
 */
using System;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Signal overload flag parameter that registers itself for overload notifications on its meter slot.
    /// </summary>
    internal sealed class ConditionSetConditionInfo : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        private SignalOverloadListenerRegistry listenerRegistry;
        private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;


        /// <summary>
        /// The registry may be null; every use below checks for null, so the parameter then works
        /// without overload notifications.
        /// </summary>
        public ConditionSetConditionInfo (ParameterContext info, SignalOverloadListenerRegistry registry)
            : base (info)
        {
            this.Name = info.Name;
            this.listenerRegistry = registry;
        }

        #region IHandlesSignalOverload implementation

        int IHandlesSignalOverload.MeterSlotNumber
        {
            // The registry uses this number to route overloads to the matching handler; it is the
            // slot number cached by the base class.
            get { return this.CachedMeterSlotNumber; }
        }

        void IHandlesSignalOverload.HandleOverload()
        {
            // True marks the flag as overloaded.
            base.ApplyFormattedValue (true);
        }

        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback
        {
            get { return this.resetLatchedOverloadCallback; }
            set { this.resetLatchedOverloadCallback = value; }
        }

        #endregion

        #region Protected methods called from our base class

        protected override void OnSlotNumberInvalidated()
        {
            // Copies the field to a local so that the null check and the call see the same
            // reference even if Dispose clears the field in between.
            SignalOverloadListenerRegistry registry = this.listenerRegistry;
            if (null != registry)
                registry.DeregisterHandler (this);
        }

        protected override void OnSlotNumberValidated()
        {
            SignalOverloadListenerRegistry registry = this.listenerRegistry;
            if (null != registry)
                registry.RegisterHandler (this);
        }

        #endregion

        #region Overridden methods from base class

        protected override bool ResetLatchedOverload()
        {
            Func<IHandlesSignalOverload, bool> callback = this.ResetLatchedOverloadCallback;
            // Short-circuits to false without invoking anything when no callback is set; otherwise
            // returns the callback's answer.
            return (null != callback) && callback (this);
        }

        #endregion

        #region IDisposable implementation

        protected override void Dispose (bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Once the callback and registry are cleared, later slot validation or reset
                    // calls do nothing; the finally block makes base.Dispose run even if
                    // deregistration throws.
                    this.ResetLatchedOverloadCallback = null;
                    var registry = this.listenerRegistry;
                    if (null != registry)
                        registry.DeregisterHandler (this);
                    this.listenerRegistry = null;
                }
            }
            finally { base.Dispose (disposing); }
        }

        #endregion
    }
}
