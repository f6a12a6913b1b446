using PRIRORA.TempestDante;

using PRIRORA.DanteDotNet.ConMon;

using System;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// This class provides an implementation of <see cref="IServesMetering"/> that does nothing.
	/// </summary>
	internal abstract class MeteringServiceBase : IServesMetering, IDisposable
	{
		/// <summary>
		/// Initialises a new instance.
		/// </summary>
		protected MeteringServiceBase()
		{
		}

		/// <summary>
		/// Each member is an explicit empty implementation; derived classes inherit no-op metering
		/// by default.
		/// </summary>
		void IDisposable.Dispose() { }
		void IServesMetering.Start() { }

		void IServesMetering.Stop() { }

		void IServesMetering.RemoveDevice(SolteRen.DeviceId removedDeviceId) { }
	}
}
