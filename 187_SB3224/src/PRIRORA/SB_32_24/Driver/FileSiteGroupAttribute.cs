/*
 * Static holder that collects, once at type initialization, the DeviceParameterId values whose
 * enum entries carry a non-null ChannelOwnershipMacroAttribute.
 */
using System.Linq;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.Driver
{
    internal static class FileSiteGroupAttribute
    {
        private static readonly DeviceParameterId[] channelOwnershipMacroParameterIds = AttributeHelpers
            .GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
            .Where(_ => _.Value != null)
            .Select(_ => _.Key).ToArray();
    }
}
