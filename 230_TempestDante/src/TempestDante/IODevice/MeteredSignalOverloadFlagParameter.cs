/*
 * A signal overload flag parameter that receives overloads from a meter registry. It registers
 * itself with the registry whenever the base class reports a valid meter slot number. It
 * deregisters when the slot becomes invalid and again on disposal. While registered, the registry
 * calls HandleOverload, which sets the flag. Resetting a latched overload is delegated to a
 * callback set from outside, and the reset reports failure when no callback is set.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Metering;
using PRIRORA.TempestDante.Metering;
using System;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Signal overload flag parameter that receives overloads from a <see cref="SignalOverloadListenerRegistry"/>.
    /// </summary>
    internal sealed class MeteredSignalOverloadFlagParameter : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        /// <summary>
        /// Cleared on disposal; after that, slot changes no longer register or deregister anything.
        /// </summary>
        private SignalOverloadListenerRegistry overloadListenerRegistry;
        private Func<IHandlesSignalOverload, bool> resetCallback;

        public MeteredSignalOverloadFlagParameter(ParameterContext context, SignalOverloadListenerRegistry registry)
            : base(context)
        {
            Name = context.Name;
            overloadListenerRegistry = registry;
        }

        /// <summary>
        /// Reports the base class's cached slot number, which is what the registry matches this
        /// handler against.
        /// </summary>
        int IHandlesSignalOverload.MeterSlotNumber
        {
            get { return CachedMeterSlotNumber; }
        }

        void IHandlesSignalOverload.HandleOverload()
        {
            // Nothing in this class passes false here; clearing the flag goes through
            // ResetLatchedOverload instead.
            ApplyFormattedValue(true, true);
        }

        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback
        {
            get { return resetCallback; }
            set { resetCallback = value; }
        }

        protected override void OnSlotNumberInvalidated()
        {
            if (overloadListenerRegistry != null)
            {
                overloadListenerRegistry.DeregisterHandler(this);
            }
        }

        protected override void OnSlotNumberValidated()
        {
            if (overloadListenerRegistry != null)
            {
                overloadListenerRegistry.RegisterHandler(this);
            }
        }

        /// <summary>
        /// Returns false when no callback is set; otherwise it returns the callback's result.
        /// Copying the delegate to a local first means the null check and the call use the same
        /// delegate even if the property changes in between.
        /// </summary>
        protected override bool ResetLatchedOverload()
        {
            Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback = ResetLatchedOverloadCallback;
            return resetLatchedOverloadCallback != null && resetLatchedOverloadCallback(this);
        }

        /// <summary>
        /// The callback, registration and registry are cleared only when disposing. base.Dispose
        /// runs in finally, so it is still reached if DeregisterHandler throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ResetLatchedOverloadCallback = null;
                    if (overloadListenerRegistry != null)
                    {
                        overloadListenerRegistry.DeregisterHandler(this);
                    }
                    overloadListenerRegistry = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
