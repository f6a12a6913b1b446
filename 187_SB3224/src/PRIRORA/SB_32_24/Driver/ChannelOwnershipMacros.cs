/*
 * Collects, once at type initialization, the DeviceParameterId entries that carry a
 * ChannelOwnershipMacroAttribute.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.Driver
{
    internal static class ChannelOwnershipMacros
    {
        /// <summary>
        /// Entries paired with a null attribute value are dropped, and only the enum keys are kept
        /// in the array.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipMacroParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
            .Where(entry => entry.Value != null)
            .Select(entry => entry.Key)
            .ToArray();
    }
}
