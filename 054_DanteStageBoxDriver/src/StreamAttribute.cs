/*
 * Extension methods that pass a parameter host, either the channel or the GPO ownership domain,
 * and a matching list of device parameter ids to RebuildOutline. The static constructor builds
 * both id lists once, from DeviceParameterId entries read with ChannelOwnershipMacroAttribute or
 * GpoOwnershipMacroAttribute. A nested token class holds a domain id and tests device IO against
 * it.
 */
using System.Linq;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    static partial class StreamAttribute
    {
        static readonly DeviceParameterId[] channelOwnershipParameterIds;
        static readonly DeviceParameterId[] gpoOwnershipParameterIds;

        static StreamAttribute()
        {
            // Keeps the key of each entry whose value is non-null, so the array holds ids rather
            // than attributes.
            channelOwnershipParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where(entry => entry.Value != null)
                .Select(entry => entry.Key).ToArray();

            gpoOwnershipParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => entry.Key).ToArray();
        }

        /// <summary>
        /// Uses DomainId.Channel with the channel id list; ListBookmark does the same with
        /// DomainId.Gpo and the GPO list.
        /// </summary>
        public static void ReduceBuilder<TParameterHost>(this TParameterHost host)
            where TParameterHost : IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO =>
            RebuildOutline(host, DomainId.Channel, channelOwnershipParameterIds);

        public static void ListBookmark<TParameterHost>(this TParameterHost host)
            where TParameterHost : IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO =>
            RebuildOutline(host, DomainId.Gpo, gpoOwnershipParameterIds);

        /// <summary>
        /// Returns the ownable's OwnershipContext as it stands.
        /// </summary>
        static IOwnershipContext ViewConnection<TParameterHost>(IOwnable ownable)
            where TParameterHost : IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            return ownable.OwnershipContext;
        }
        sealed class TemplateToken<T0>
            where T0 : IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            public DomainId domainId;

            /// <summary>
            /// Predicate that is true when the IO's ownership domain equals the domainId field, so
            /// the field must be set before use.
            /// </summary>
            public bool ClearCommand(DanteDeviceIO deviceIO) =>
                deviceIO.OwnershipDomainId == domainId;
        }
    }
}
