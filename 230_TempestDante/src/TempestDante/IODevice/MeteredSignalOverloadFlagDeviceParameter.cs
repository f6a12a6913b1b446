/*
 * Connects the overload flag to a SignalOverloadListenerRegistry. The flag registers itself as a
 * handler when the base reports a valid meter slot, and deregisters when that slot is invalidated
 * or when it is disposed. HandleOverload latches the flag to true. A clear succeeds only if
 * ResetLatchedOverloadCallback is set and returns true for this handler. With a null registry,
 * registration and deregistration are simply skipped.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using System;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class MeteredSignalOverloadFlagDeviceParameter : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        private SignalOverloadListenerRegistry signalOverloadListenerRegistry;

        #region Constructors
        public MeteredSignalOverloadFlagDeviceParameter(ParameterContext context, SignalOverloadListenerRegistry signalOverloadListenerRegistry)
            : base(context)
        {
            Name = context.Name;
            this.signalOverloadListenerRegistry = signalOverloadListenerRegistry;
        }

        int IHandlesSignalOverload.MeterSlotNumber
        {
            get
            {
                // The registry sees the base's cached slot number, which is -1 while no valid slot
                // is known.
                return CachedMeterSlotNumber;
            }
        }

        void IHandlesSignalOverload.HandleOverload()
        {
            // The flag is set to true directly here, because RequestSet refuses true.
            ApplyFormattedValue(true, true);
        }

        #endregion

        private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;

        #region Public/internal
        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback
        {
            set
            {
                resetLatchedOverloadCallback = value;
            }
            get
            {
                return resetLatchedOverloadCallback;
            }
        }
        #endregion

        #region Protected

        protected override void OnSlotNumberInvalidated()
        {
            // Copying the field to a local means the null check and the call both use the same
            // reference.
            SignalOverloadListenerRegistry registry = signalOverloadListenerRegistry;
            if (registry == null)
            {
                return;
            }

            registry.DeregisterHandler(this);
        }

        protected override void OnSlotNumberValidated()
        {
            SignalOverloadListenerRegistry registry = signalOverloadListenerRegistry;
            if (registry == null)
            {
                return;
            }

            registry.RegisterHandler(this);
        }

        protected override bool ResetLatchedOverload()
        {
            var callback = ResetLatchedOverloadCallback;
            // Without a callback the clear is reported as failed and the flag stays latched.
            return callback != null && callback(this);
        }

        #endregion

        #region IDisposable
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Clearing the callback first means no later clear can reach it.
                    ResetLatchedOverloadCallback = null;
                    SignalOverloadListenerRegistry registry = this.signalOverloadListenerRegistry;
                    if (registry != null)
                    {
                        // Deregistration happens only when a valid slot is cached, because
                        // registration happens only then.
                        if (this.SlotNumberValid)
                        {
                            registry.DeregisterHandler(this);
                        }
                    }
                    // Clearing the registry here matters for what follows: base.Dispose sets
                    // MeterSlotParameter to null, and the invalidation that triggers then finds no
                    // registry, so the handler is not deregistered a second time.
                    this.signalOverloadListenerRegistry = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
