/*
 * Holds the device parameter ids marked as channel-ownership macros, and a matcher that tests
 * whether a device IO belongs to a given ownership domain.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Driver;

namespace SB_32_24.Driver
{
	static class PluginTokenActivityService
	{
		/// <summary>
		/// Computed once at type initialisation, keeping only the DeviceParameterId entries whose
		/// ChannelOwnershipMacroAttribute value is non-null.
		/// </summary>
		static readonly DeviceParameterId[] ownershipMacroParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray();

		sealed class DomainMatcher<TDriver> where TDriver : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
		{
			public DomainId domainId;

			/// <summary>
			/// An IO with no ownership domain id never matches.
			/// </summary>
			internal bool IsInDomain(DanteDeviceIO deviceIO) { return deviceIO.OwnershipDomainId.HasValue && (deviceIO.OwnershipDomainId.Value == domainId); }
		}
	}
}
