/*
 * Links channel ownership macros to the ownership contexts of the driver's IO in one domain. The
 * macro ids come from DeviceParameterId entries marked with ChannelOwnershipMacroAttribute. Each
 * macro found on the driver gets the same array of contexts.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;
using System.Linq;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace SB_32_24.Driver
{
    internal static class ViewScopeDatabaseEditor
    {
        /// <summary>
        /// Computed once when the type first loads. It keeps only enum entries whose attribute
        /// value is not null.
        /// </summary>
        private static readonly DeviceParameterId[] ownershipMacroParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray();

        /// <summary>
        /// Hands the ownership contexts of the driver's IO in one ownership domain to each of its
        /// channel ownership macros, so that the macros act on that domain's channels.
        /// </summary>
        internal static void RegisterOwnershipMacroContexts<TDevice>(TDevice driver, DomainId domainId)
            where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            var matcher = new DomainMatcher<TDevice> { domainId = domainId };
            // The ToArray call gathers the contexts once and passes the same array to every macro.
            // IO outside the domain, or not IOwnable, adds no context.
            var contexts = driver.DanteDeviceIO.Where(matcher.Matches).OfType<IOwnable>().Select(ownable => ownable.OwnershipContext).ToArray();
            // Macro ids with no parameter of that type on this driver yield null and are dropped.
            foreach (var macro in ownershipMacroParameterIds.Select(driver.GetDeviceParameter<OwnershipMacroDeviceParameter>).WhereNotNull())
            {
                macro.RegisterOwnershipContexts(contexts);
            }
        }

        private sealed class DomainMatcher<TDevice> where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            public DomainId domainId;

            /// <summary>
            /// IO with no ownership domain never matches, so it is left out of every domain.
            /// </summary>
            internal bool Matches(DanteDeviceIO deviceIO)
            {
                if (deviceIO.OwnershipDomainId.HasValue)
                {
                    return deviceIO.OwnershipDomainId.Value == this.domainId;
                }
                return false;
            }
        }
    }
}
