/*
 * A signal-overload flag parameter that registers itself with an overload registry while its meter
 * slot number is valid. It deregisters when the slot becomes invalid or the parameter is disposed.
 * An overload reported through the registry sets the flag value, and clearing a latched overload
 * is delegated to an optional callback.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice
{
	internal sealed class ToolbarTypeActivityService : SignalOverloadFlagDeviceParameter, IHandlesSignalOverload
	{
		private SignalOverloadListenerRegistry overloadRegistry;
		private Func<IHandlesSignalOverload, bool> resetLatchedOverloadCallback;

		public ToolbarTypeActivityService(ParameterContext context, SignalOverloadListenerRegistry registry)
			: base(context)
		{
			Name = context.Name;
			overloadRegistry = registry;
		}

		int IHandlesSignalOverload.MeterSlotNumber { get { return CachedMeterSlotNumber; } }

		void IHandlesSignalOverload.HandleOverload()
		{
			ApplyFormattedValue(true, true);
		}

		public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback { get { return resetLatchedOverloadCallback; } set { resetLatchedOverloadCallback = value; } }

		protected override void OnSlotNumberInvalidated()
		{
			overloadRegistry?.DeregisterHandler(this);
		}

		protected override void OnSlotNumberValidated()
		{
			overloadRegistry?.RegisterHandler(this);
		}


		protected override bool ResetLatchedOverload()
		{
			// Yields false when no callback is set, because a null result compared with true is
			// false.
			return ResetLatchedOverloadCallback?.Invoke(this) == true;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					ResetLatchedOverloadCallback = null;
					overloadRegistry?.DeregisterHandler(this);
					// Nulling the registry turns later slot-number notifications into no-ops
					// through the null-conditional calls.
					overloadRegistry = null;
				}
			}
			finally
			{
				// Placed in finally so base disposal still runs if deregistration throws.
				base.Dispose(disposing);
			}
			
		}
	}
}
