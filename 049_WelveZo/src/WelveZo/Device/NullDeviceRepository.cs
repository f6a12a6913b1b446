using SolteRen;
using PRIRORA.WelveZo.Device;
using System;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Base for an <see cref="ILooksUpDevices"/> which does not support device lookups.
	/// </summary>
	internal abstract class NullDeviceRepository : ILooksUpDevices
	{
        protected NullDeviceRepository() { }
		#region ILooksUpDevice implementation

		/// <summary>
		/// Always throws a <see cref="NotSupportedException"/>.
		/// </summary>
		RenraTroDevice[] ILooksUpDevices.AllDevices
		{
			// Both lookups are explicit interface members and fail; derived classes add nothing to
			// the lookup contract.
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Always throws a <see cref="NotSupportedException"/>.
		/// </summary>
		RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId deviceId)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
