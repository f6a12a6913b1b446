using System;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Implements a local implementation of a <see cref="SignalOverloadFlagDeviceParameter"/>
    /// suitable for encapsulating the Dante built-in signal overload flags.
    /// Maintains signal meter listener registration.
    /// </summary>
    internal sealed class DanteSignalOverloadFlagDeviceParameter : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {

        #region Public Instance Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DanteSignalOverloadFlagDeviceParameter"/> class.
        /// </summary>
        /// <param name="context">The device parameter context.</param>
        /// <param name="signalOverloadListenerRegistry">
        /// The signal overload listener registry with which to register this instance.
        /// </param>
        public DanteSignalOverloadFlagDeviceParameter(
            ParameterContext context, SignalOverloadListenerRegistry signalOverloadListenerRegistry)
            : base(context)
        {
            // The parameter takes the context's name as its own.
            Name = context.Name;
            listenerRegistry = signalOverloadListenerRegistry;
        }

        #endregion Public Instance Constructors

        #region Explicit Interface Members

        int IHandlesSignalOverload.MeterSlotNumber
        {
            get { return CachedMeterSlotNumber; }
        }

        /// <summary>
        /// Called from the meter listener when an overload is detected; the flag is applied as
        /// true.
        /// </summary>
        void IHandlesSignalOverload.HandleOverload()
        {
            base.ApplyFormattedValue(true, true);
        }

        #endregion Explicit Interface Members

        #region Public Instance Properties

        /// <summary>
        /// Gets or sets the callback invoked to reset latched overload indications
        /// for this device parameter.
        /// </summary>
        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback
        {
            get
            {
                return resetLatchedOverloadCallback;
            }

            set
            {
                resetLatchedOverloadCallback = value;
            }
        }

        #endregion Public Instance Properties

        #region Protected Instance Methods
        
        /// <summary>
        /// Handles the case when the interest slot number property of this device parameter
        /// has been invalidated.
        /// </summary>
        protected override void OnSlotNumberInvalidated()
        {
            // Deregisters while the slot number is invalid, so no overloads are routed to a stale
            // meter slot.
            listenerRegistry?.DeregisterHandler(this);
        }

        /// <summary>
        /// Handles the case when the interest slot number property of this device parameter
        /// has been validated.
        /// </summary>
        protected override void OnSlotNumberValidated()
        {
            // Registers again once a valid slot number is known; the registry reads it through
            // MeterSlotNumber.
            listenerRegistry?.RegisterHandler(this);
        }

        /// <summary>
        /// Helper routine to perform the signal overload flag reset.
        /// </summary>
        /// <returns>The result of the reset callback, or false if no callback is set.</returns>
        protected override bool ResetLatchedOverload()
        {
            // The callback is read once into a local so a concurrent clear cannot null it between
            // the check and the call.
            var callback = ResetLatchedOverloadCallback;
            // Without a callback the reset reports false.
            return ((callback is not null) && callback(this));
        }

        #endregion Protected Instance Methods

        #region Protected Overridden Methods

        /// <summary>
        /// Disposes of managed and native resources owned by this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The callback is dropped and the registry deregistered and released before the
                // base disposes, and the finally ensures the base runs even if deregistration
                // throws.
                if (disposing)
                {
                    ResetLatchedOverloadCallback = null;
                    listenerRegistry?.DeregisterHandler(this);
                    // Clearing the field makes later slot-number changes do nothing after
                    // disposal.
                    listenerRegistry = null;
                }
            }

            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion Protected Overridden Methods

        #region Private Instance Fields

        private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;
        private SignalOverloadListenerRegistry listenerRegistry;

        #endregion Private Instance Fields
    }

    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *
}
