/*
 * Abstract base for IDeviceLink whose Contract, ResolutionData and LinkSettings are explicit
 * getters that throw NotSupportedException. Only HasEverResolved is left for subclasses to supply.
 * The offline configuration class reports WasEverNetworked from this property.
 */
using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	internal abstract class IconServiceBuilderType : IDeviceLink
	{
		protected IconServiceBuilderType()
		{
		}

		DeviceLinkingContract PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IDeviceLink.Contract
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		DeviceResolutionData PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IDeviceLink.ResolutionData
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		DeviceSettings PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IDeviceLink.LinkSettings
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public abstract bool HasEverResolved
		{
			get;
		}
	}
}
