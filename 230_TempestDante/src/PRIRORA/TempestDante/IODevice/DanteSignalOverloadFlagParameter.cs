/*
 * Acts as an overload flag that joins a SignalOverloadListenerRegistry as an overload handler. It
 * registers itself while its meter slot number is valid and deregisters when the slot becomes
 * invalid or the parameter is disposed. An overload sets the flag through ApplyFormattedValue.
 * Resetting a latched overload is left to an external callback.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib.Extensions;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Parameter of a Dante IO device that is true when the device is experiencing a metered signal overload.
    /// </summary>
    internal sealed class DanteSignalOverloadFlagParameter : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        private SignalOverloadListenerRegistry listenerRegistry;
        /// <summary>
        /// When no callback is set, ResetLatchedOverload returns false.
        /// </summary>
        private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;

        public DanteSignalOverloadFlagParameter(ParameterContext context, SignalOverloadListenerRegistry listenerRegistry)
            : base(context)
        {
            Name = context.Name;
            this.listenerRegistry = listenerRegistry;
        }

        int IHandlesSignalOverload.MeterSlotNumber
        {
            get
            {
                // Exposes the base class's cached slot number to the overload handler interface.
                return CachedMeterSlotNumber;
            }
        }

        void IHandlesSignalOverload.HandleOverload()
        {
            ApplyFormattedValue(true, true);
        }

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

        protected override void OnSlotNumberInvalidated()
        {
            // Registration follows slot validity, so this handler stays registered only while its
            // slot number is valid.
            listenerRegistry.MaybeCall(listener => listener.DeregisterHandler(this));
        }

        protected override void OnSlotNumberValidated()
        {
            listenerRegistry.MaybeCall(listener => listener.RegisterHandler(this));
        }

        protected override bool ResetLatchedOverload()
        {
            // The local copy keeps the null check and the call on the same delegate, even if the
            // property is cleared between them.
            var callback = ResetLatchedOverloadCallback;

            return callback != null && callback(this);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The callback is cleared and this handler is deregistered before the registry
                    // reference is dropped.
                    ResetLatchedOverloadCallback = null;
                    listenerRegistry.MaybeCall(listener => listener.DeregisterHandler(this));
                    listenerRegistry = null;
                }
            }
            finally
            {
                // Running base.Dispose in finally ensures base cleanup even if deregistration
                // throws.
                base.Dispose(disposing);
            }
        }
    }
}
