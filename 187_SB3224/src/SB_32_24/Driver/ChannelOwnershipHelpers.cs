/*
 * Collects every DeviceParameterId enum entry that carries a ChannelOwnershipMacroAttribute, once
 * at type initialisation, and keeps only the ids in an array.
 */
using System.Linq;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	static class ChannelOwnershipHelpers
	{
		static readonly DeviceParameterId[] channelOwnershipParameterIds =
		(from ownershipAttribute in
				AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
				         .Where(entry => entry.Value != null)
		 select ownershipAttribute.Key).ToArray();
	}
}
