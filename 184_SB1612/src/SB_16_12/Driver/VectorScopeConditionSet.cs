/*
 * At type initialisation, collects the DeviceParameterId values that AttributeHelpers pairs with a
 * non-null ChannelOwnershipMacroAttribute value. A nested generic helper stores a DomainId and
 * tests whether a given DanteDeviceIO belongs to that ownership domain.
 */
#region Using Directives
using System.Linq;

using PRIRORA.SB_16_12;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Ownership.Control;
#endregion

namespace SB_16_12.Driver
{
    internal static class VectorScopeConditionSet
    {
        /// <summary>
        /// Entries whose paired value is null are dropped, and only the ids are kept.
        /// </summary>
        private static readonly DeviceParameterId[] ChannelOwnershipParameterIds = PRIRORA.UtilsLib.AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
            .Where(ownershipEntry => ownershipEntry.Value != null)
            .Select(ownershipEntry => ownershipEntry.Key)
            .ToArray();

        private sealed class IconDesignerConditionSet<T> where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            public PRIRORA.WelveZo.Ownership.DomainId OwnershipDomainId;

            internal bool PublishAssistant(DanteDeviceIO OwnershipContext)
            {
                // If the context has no domain, the result is false, even when OwnershipDomainId
                // holds its default value.
                if (OwnershipContext.OwnershipDomainId.HasValue)
                {
                    return OwnershipContext.OwnershipDomainId.Value == OwnershipDomainId;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
