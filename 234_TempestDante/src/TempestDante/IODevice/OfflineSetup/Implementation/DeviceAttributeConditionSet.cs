/*
 * Abstract base that satisfies IDeviceLink while leaving only the HasEverResolved flag for derived
 * classes to supply; its three link members are explicit interface implementations that throw
 * NotSupportedException whenever read through an IDeviceLink reference.
 */
using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.Utils;


namespace TempestDante.IODevice.OfflineSetup.Implementation
{

	/// <summary>
	/// defines a base class for graph resolvable devices condition sets
	/// </summary>
	internal abstract class DeviceAttributeConditionSet:
		IDeviceLink
	{
		#region Constructors

		protected
		DeviceAttributeConditionSet()
		{}

		#endregion


		#region Exposed Properties

		/// <summary>
		/// Abstract, so each derived class decides how resolution history is tracked.
		/// </summary>
		public
		abstract
		bool
		HasEverResolved
		{
			get;
		}

		#endregion



		#region IDeviceLink

		/// <summary>
		/// Explicit implementation keeps this member off the class's own surface; it is reachable
		/// only through an IDeviceLink cast.
		/// </summary>
		DeviceLinkingContract
		IDeviceLink.Contract
		{
			get
			{
				throw
					new
						NotSupportedException();
			}
		}

		DeviceResolutionData
		IDeviceLink.ResolutionData
		{
			get
			{
				throw
					new
						NotSupportedException();
			}
		}

		DeviceSettings
		IDeviceLink.LinkSettings
		{
			get
			{
				throw
					new
						NotSupportedException();
			}
		}

		#endregion
	}
}
