using System;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     A signal overload flag parameter stating whether or not the associated
    ///     audio channel has been overloaded or clipped.
    ///     These parameters are latched.
    /// </summary>
    internal sealed class TeltanexQueueDirectoryManager :
        SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        /// <param name="context">Field-frame parameter fields.</param>
        /// <param name="signalOverloadListenerRegistry">Subject to observe for overload trigger events.</param>
        public TeltanexQueueDirectoryManager(
            ParameterContext context,
            SignalOverloadListenerRegistry signalOverloadListenerRegistry) : 
            base(context)
        {
            Name = context.Name;
            overloadListenerRegistry = signalOverloadListenerRegistry;
        }

        /// <summary>
        /// The overload registry matches events to this handler by meter slot, so it is only
        /// registered while the slot number is valid.
        /// </summary>
        int IHandlesSignalOverload.MeterSlotNumber => CachedMeterSlotNumber;

        /// <summary>
        /// Overloads set the latched flag to true; it stays set until ResetLatchedOverload clears
        /// it through the callback.
        /// </summary>
        void IHandlesSignalOverload.HandleOverload() => ApplyFormattedValue(true, true);

        /// <summary>
        /// Callback when the parameter's latched overload or clip condition is reset when a reset-register operation is applied.
        /// </summary>
        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback { get; set; }

        /// <summary>
        /// Stops listening for overloads when the meter slot number becomes invalid.
        /// </summary>
        protected override void OnSlotNumberInvalidated()
        {
            // Deregistering keeps overloads reported for a stale slot from reaching this
            // parameter.
            overloadListenerRegistry?.DeregisterHandler(this);
        }

        /// <summary>
        /// Starts listening for overloads when the meter slot number becomes valid.
        /// </summary>
        protected override void OnSlotNumberValidated()
        {
            overloadListenerRegistry?.RegisterHandler(this);
        }

        /// <summary>
        /// Resets the latched overload or clip condition when a reset-register operation is applied.
        /// </summary>
        /// <returns>True if the reset operation went through and false otherwise.</returns>
        protected override bool ResetLatchedOverload()
        {
            // The callback is copied to a local first so that a concurrent clear to null between
            // the check and the call cannot cause a null invocation.
            Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback = ResetLatchedOverloadCallback;
            // With no callback the reset reports false, and the latched state is left as it is.
            return resetLatchedOverloadCallback != null && resetLatchedOverloadCallback(this);
        }

        /// <summary>
        /// Releases the callback and stops listening for overloads.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping the callback and the registry link releases references to the owner
                    // and listener, so neither keeps the other alive.
                    ResetLatchedOverloadCallback = null;
                    overloadListenerRegistry?.DeregisterHandler(this);
                    overloadListenerRegistry = null;
                }
            }
            finally
            {
                // The base dispose runs even if deregistration throws.
                base.Dispose(disposing);
            }
        }

        private SignalOverloadListenerRegistry overloadListenerRegistry;
    }
}
