/*
 * Collects, once when the static class is first initialized, the DeviceParameterId entries that
 * carry ChannelOwnershipMacroAttribute.
 */
using System.Linq;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.SB_16_12;

namespace SB_16_12.Driver
{
	/// <summary>
	/// Exposes descriptors of device parameters annotated with the ChannelOwnershipMacroAttribute
	/// </summary>
	static class OwnershipMacroParameters
	{
		/// <summary>
		/// Entries whose attribute Value is null are dropped. Only their Key IDs are kept, copied
		/// into an array by the static initializer.
		/// </summary>
		static readonly DeviceParameterId[] ownershipMacroParameterIds =
			AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
			                .Where(entry => entry.Value != null)
			                .Select(entry => entry.Key)
			                .ToArray();
	}
}
