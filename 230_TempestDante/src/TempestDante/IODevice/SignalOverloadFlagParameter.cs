/*
 * Connects an overload flag parameter to a signal overload listener registry. The parameter is
 * registered while its meter slot number is valid and removed when the slot is invalidated or the
 * parameter is disposed. A reported overload is written to the parameter with force. Resetting a
 * latched overload is passed on to a callback that can be replaced.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;
using System;

namespace PRIRORA.TempestDante.IODevice {
	/// <summary>
	/// This class extends <see cref="SignalOverloadFlagDeviceParameter"/> by responding to signal clip events
	/// and forwarding events to the device parameter framework.
	/// </summary>
	internal sealed class SignalOverloadFlagParameter : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload {
		public SignalOverloadFlagParameter(ParameterContext context, SignalOverloadListenerRegistry listenerRegistry) : 
		base(context) {
			Name = context.Name;
			signalOverloadListenerRegistry = listenerRegistry;
		}

		/// <summary>
		/// The registry reads the slot from the base class's cached value.
		/// </summary>
		int IHandlesSignalOverload.MeterSlotNumber => CachedMeterSlotNumber;

		/// <summary>
		/// force is true, so the overload is applied on every report.
		/// </summary>
		void IHandlesSignalOverload.HandleOverload() => ApplyFormattedValue(signalOverload: true, force: true);

		/// <summary>
		/// Delegate/callback property invoked to reset latched overload.
		/// </summary>
		public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback {
			get => resetLatchedOverloadCallback;
			set => resetLatchedOverloadCallback = value;
		}

		/// <summary>
		/// The ?. operator makes these no-ops once Dispose has cleared the registry.
		/// </summary>
		protected override void OnSlotNumberInvalidated() => signalOverloadListenerRegistry?.DeregisterHandler(this);
		protected override void OnSlotNumberValidated() => signalOverloadListenerRegistry?.RegisterHandler(this);

		/// <summary>
		/// The result is false when no callback is set, because null == true is false.
		/// </summary>
		protected override bool ResetLatchedOverload() => ResetLatchedOverloadCallback?.Invoke(this) == true;

		protected override void Dispose(bool disposing) {
			try {
				// The callback is cleared and the handler removed from the registry so the
				// registry no longer refers to this parameter.
				if(disposing) {
					ResetLatchedOverloadCallback = null;
					signalOverloadListenerRegistry?.DeregisterHandler(this);
					signalOverloadListenerRegistry = null;
				}
			}
			finally {
				// This runs in finally, so base disposal still happens if deregistration throws.
				base.Dispose(disposing);
			}
		}

		private SignalOverloadListenerRegistry signalOverloadListenerRegistry;
		private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;
	}
}
