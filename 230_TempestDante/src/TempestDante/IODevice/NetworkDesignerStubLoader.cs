/*
 * Signal-overload flag parameter that also registers itself as an overload handler. It is
 * registered with the listener registry while its meter slot number is valid, and deregistered
 * when the slot is invalidated or the object is disposed. A handled overload calls
 * ShowFormAndTestStream(true). Resetting a latched overload is delegated to an optional callback
 * that receives this instance.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.Metering;
using System;

namespace PRIRORA.TempestDante.IODevice {
    /// <summary>
    /// Represents a signal overload flag parameter which handles metered signal overloads.
    /// </summary>
    internal sealed class NetworkDesignerStubLoader : PRIRORA.TempestDante.IODevice.Control.SignalOverloadFlagDeviceParameter, IHandlesSignalOverload {
        /// <summary>
        /// Set to null on dispose, so the null-conditional calls turn later slot changes into
        /// no-ops.
        /// </summary>
        private SignalOverloadListenerRegistry overloadListenerRegistry;
        private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;

        public NetworkDesignerStubLoader(RegistryDictionaryRegistryTree parameter, SignalOverloadListenerRegistry listenerRegistry)
            : base(parameter) {
            this.Name = parameter.Name;
            overloadListenerRegistry = listenerRegistry;
        }

        int IHandlesSignalOverload.MeterSlotNumber {
            get {
                // Exposes the base class's cached slot number through the interface.
                return CachedMeterSlotNumber;
            }
        }
        
        void IHandlesSignalOverload.HandleOverload() {
            ShowFormAndTestStream(true);
        }

        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback {
            get {
                return resetLatchedOverloadCallback;
            }
            set {
                resetLatchedOverloadCallback = value;
            }
        }

        /// <summary>
        /// Called by the base when the slot number becomes invalid, which deregisters the handler
        /// until a valid slot exists again.
        /// </summary>
        protected override void OnSlotNumberInvalidated() {
            overloadListenerRegistry?.DeregisterHandler(this);
        }

        protected override void OnSlotNumberValidated() {
            overloadListenerRegistry?.RegisterHandler(this);
        }

        /// <summary>
        /// Returns false when no callback is set. Otherwise it returns whatever the callback
        /// reports for this instance.
        /// </summary>
        protected override bool ResetLatchedOverload() {
            var callback = ResetLatchedOverloadCallback;
            return (callback != null && callback(this));
        }

        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // Clear our callbacks.
                    ResetLatchedOverloadCallback = null;

                    // Deregister ourself from the signal overload listener registry.
                    overloadListenerRegistry?.DeregisterHandler(this);
                    overloadListenerRegistry = null;
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
    }
}
