/*
 * Collects, once at type initialization, each DeviceParameterId enum value that carries a
 * ChannelOwnershipMacroAttribute into a private static array.
 */
using System.Linq;
using PRIRORA;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace SB_16_12.Driver
{
	internal static class OwnershipMacroParameters
	{
		/// <summary>
		/// The helper yields identifier/attribute pairs, and pairs whose attribute is null are
		/// dropped, leaving only the marked identifiers.
		/// </summary>
		private	static readonly DeviceParameterId[]			ownershipMacroParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where<KeyValuePair<DeviceParameterId, ChannelOwnershipMacroAttribute>>((KeyValuePair<DeviceParameterId, ChannelOwnershipMacroAttribute> k) => k.Value != null).Select<KeyValuePair<DeviceParameterId, ChannelOwnershipMacroAttribute>, DeviceParameterId>((KeyValuePair<DeviceParameterId, ChannelOwnershipMacroAttribute> t) => t.Key).ToArray<DeviceParameterId>();
	}
}
