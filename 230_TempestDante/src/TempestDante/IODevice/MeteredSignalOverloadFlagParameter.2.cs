// ReSharper disable CheckNamespace

namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.Metering;

    /// <summary>
    /// Overload flag parameter that keeps itself registered with a SignalOverloadListenerRegistry
    /// while its meter slot number is valid, so the registry can deliver overloads through
    /// HandleOverload. Resetting a latched overload is delegated to a callback that can be set from
    /// outside.
    /// </summary>
    internal sealed class MeteredSignalOverloadFlagParameter : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        #region Fields

        private SignalOverloadListenerRegistry overloadListenerRegistry;

        private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;

        #endregion

        public MeteredSignalOverloadFlagParameter(ParameterContext parameterContext,
            SignalOverloadListenerRegistry listenerRegistry) :
                base(parameterContext)
        {
            Name = parameterContext.Name;

            overloadListenerRegistry = listenerRegistry;
        }

        #region IHandlesSignalOverload Members

        int IHandlesSignalOverload.MeterSlotNumber
        {
            get { return CachedMeterSlotNumber; }
        }

        void IHandlesSignalOverload.HandleOverload()
        {
            ApplyFormattedValue(true, true);
        }

        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback
        {
            get { return resetLatchedOverloadCallback; }
            set { resetLatchedOverloadCallback = value; }
        }

        #endregion

        protected override void OnSlotNumberInvalidated()
        {
            // The registry is read into a local because Dispose sets the field to null. After
            // disposal, slot changes no longer register or deregister anything.
            var registry = overloadListenerRegistry;
            if (registry != null)
            {
                registry.DeregisterHandler(this);
            }
        }

        protected override void OnSlotNumberValidated()
        {
            var registry = overloadListenerRegistry;
            if (registry != null)
            {
                registry.RegisterHandler(this);
            }
        }

        /// <summary>
        /// Returns false when no callback is set, so without a callback a latched overload is never
        /// reported as reset.
        /// </summary>
        protected override bool ResetLatchedOverload()
        {
            var callback = ResetLatchedOverloadCallback;
            return callback != null && callback(this);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The callback is cleared first so that no reset can call back into its owner
                    // after disposal. After that, the handler is deregistered and the registry
                    // reference is dropped.
                    ResetLatchedOverloadCallback = null;

                    var registry = overloadListenerRegistry;
                    if (registry != null)
                    {
                        registry.DeregisterHandler(this);
                    }
                    overloadListenerRegistry = null;
                }
            }
            finally
            {
                // base.Dispose runs in finally, so the base cleanup still happens even if
                // deregistration throws.
                base.Dispose(disposing);
            }
        }
    }
}
