/*
 * Collects, once at type initialisation, the DeviceParameterId entries whose
 * ChannelOwnershipMacroAttribute value is non-null, keeping only those ids.
 */
using System.Linq;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal static class OwnershipMacroHelpers
    {
        private static readonly DeviceParameterId[] MacroParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
            .Where(entry => entry.Value != null)
            .Select(entry => entry.Key)
            .ToArray();
    }
}
