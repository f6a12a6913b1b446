/*
 * A signal overload flag parameter that also handles overloads for its own meter slot. It
 * registers with the overload listener registry when the base reports its slot number valid, and
 * deregisters when the slot is invalidated or the object is disposed. An overload sets the flag.
 * Resetting a latched overload is passed to a callback assigned from outside.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class ToolbarAttributeSymbolSite: SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        SignalOverloadListenerRegistry signalOverloadListenerRegistry;
        /// <summary>
        /// A null callback makes a latched-overload reset report false.
        /// </summary>
        Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;

        public ToolbarAttributeSymbolSite(
            ParameterContext parameterContext, SignalOverloadListenerRegistry listenerRegistry)
            : base(parameterContext)
        {
            this.Name = parameterContext.Name;
            signalOverloadListenerRegistry = listenerRegistry;
        }

        /// <summary>
        /// Reports the cached slot number, which the registry uses to route overloads to this
        /// handler.
        /// </summary>
        int IHandlesSignalOverload.MeterSlotNumber => CachedMeterSlotNumber;

        void IHandlesSignalOverload.HandleOverload()
        {
            // Applies true through the base parameter to mark the overload.
            this.ApplyFormattedValue(true, true);
        }

        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback
        {
            get => resetLatchedOverloadCallback;
            set => resetLatchedOverloadCallback = value;
        }

        protected override void OnSlotNumberInvalidated()
        {
            // With no registry, slot changes do nothing.
            signalOverloadListenerRegistry?.DeregisterHandler(this);
        }

        protected override void OnSlotNumberValidated()
        {
            signalOverloadListenerRegistry?.RegisterHandler(this);
        }

        /// <summary>
        /// The comparison with true turns a missing callback into false.
        /// </summary>
        protected override bool ResetLatchedOverload() => ResetLatchedOverloadCallback?.Invoke(this) == true;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ResetLatchedOverloadCallback = null;

                    // Deregisters only while the slot is valid, which matches registration in
                    // OnSlotNumberValidated.
                    if (signalOverloadListenerRegistry != null && SlotNumberValid)
                    {
                        signalOverloadListenerRegistry.DeregisterHandler(this);
                    }
                    // Clearing the registry makes later slot callbacks do nothing.
                    signalOverloadListenerRegistry = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
