/*
 * An overload flag parameter that plugs into a SignalOverloadListenerRegistry. It registers itself
 * when its meter slot number becomes valid, and deregisters when the slot is invalidated or the
 * object is disposed. HandleOverload sets the flag by applying the value true. Resetting a latched
 * overload is handed to an optional callback.
 */
using System;
using SolteRen;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class MenuInfoBuilderType : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
    {
        private SignalOverloadListenerRegistry overloadListenerRegistry;
        private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;

        public MenuInfoBuilderType(ParameterContext context, SignalOverloadListenerRegistry listenerRegistry)
            : base(context)
        {
            Name = context.Name;
            overloadListenerRegistry = listenerRegistry;
        }

        int IHandlesSignalOverload.MeterSlotNumber => CachedMeterSlotNumber;

        void IHandlesSignalOverload.HandleOverload() => ApplyFormattedValue(true);

        public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback { get => resetLatchedOverloadCallback; set => resetLatchedOverloadCallback = value; }

        protected override void OnSlotNumberInvalidated()
        {
            overloadListenerRegistry?.DeregisterHandler(this);
        }

        protected override void OnSlotNumberValidated()
        {
            overloadListenerRegistry?.RegisterHandler(this);
        }

        protected override bool ResetLatchedOverload()
        {
            // With no callback assigned, a reset reports false.
            return ResetLatchedOverloadCallback?.Invoke(this) ?? false;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Clearing the callback and deregistering here stops the registry from reaching a
                // disposed handler, even if the slot number was still valid.
                if (disposing)
                {
                    ResetLatchedOverloadCallback = null;
                    overloadListenerRegistry?.DeregisterHandler(this);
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
