/*
 * A signal overload flag parameter that joins the given overload listener registry while its meter
 * slot number is valid. It leaves the registry when the slot is invalidated or the parameter is
 * disposed. The registry reads the slot through MeterSlotNumber and calls HandleOverload, which
 * sets the flag. Resetting a latched overload is delegated to a callback supplied by the caller.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;

    using PRIRORA;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.Metering;

    /// <summary>
    /// A signal overload flag parameter that is raised through the signal overload listener registry.
    /// </summary>
    internal sealed class NetworkTreeConditionSet : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        private SignalOverloadListenerRegistry signalOverloadListenerRegistry;

        public NetworkTreeConditionSet(ParameterContext setupConfig, SignalOverloadListenerRegistry signalOverloadListenerRegistry) : base(setupConfig)
        {
            this.Name = setupConfig.Name;
            this.signalOverloadListenerRegistry = signalOverloadListenerRegistry;
        }

        int IHandlesSignalOverload.MeterSlotNumber => base.CachedMeterSlotNumber;

        void IHandlesSignalOverload.HandleOverload()
        {
            base.ApplyFormattedValue(true, true);
        }

        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback { get; set; }

        protected override void OnSlotNumberInvalidated()
        {
            this.signalOverloadListenerRegistry?.DeregisterHandler(this);
        }

        protected override void OnSlotNumberValidated()
        {
            this.signalOverloadListenerRegistry?.RegisterHandler(this);
        }

        protected override bool ResetLatchedOverload()
        {
            // Without a callback, the reset reports false.
            return this.ResetLatchedOverloadCallback?.Invoke(this) ?? false;
        }

        /// <summary>
        /// While disposing, the callback and the registry are cleared, so later slot notifications
        /// do nothing through the null-conditional calls. base.Dispose runs in finally even if
        /// deregistration throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.ResetLatchedOverloadCallback = null;
                    this.signalOverloadListenerRegistry?.DeregisterHandler(this);
                    this.signalOverloadListenerRegistry = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
