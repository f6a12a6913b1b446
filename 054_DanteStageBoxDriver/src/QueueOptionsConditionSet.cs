/*
 * Extension methods that apply one ownership domain to a set of device parameters. The
 * channel-ownership parameter set goes with the vendor IP control domain, and the GPO-assignable
 * set goes with the GPO domain. Both sets are read once, at type initialization, from attributes
 * on the DeviceParameterId entries. Only ids whose attribute value is not null are kept.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Linq;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.DanteStageBox;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.JalveVik.Annotations;
    using PRIRORA.UtilsLib;

    internal static partial class QueueOptionsConditionSet
    {
        // cache for figuring out which parameters to deploy and breakout ownership
        private static readonly DeviceParameterId[] OwnershipControlledParameters =
            AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => entry.Key)
                .ToArray();

        // cache for figuring out gpo assignable parameters
        private static readonly DeviceParameterId[] GpoAssignableParameters =
            AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => entry.Key)
                .ToArray();

        /// <summary>
        /// Hands the device, DomainId.VendorIpControl and the cached channel-ownership ids to
        /// DeleteStore. The device must host both accessible parameters and Dante device IO.
        /// </summary>
        public static void AttachDialog<T>(this T device)
            where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            DeleteStore<T>(device, DomainId.VendorIpControl, OwnershipControlledParameters);
        }

        /// <summary>
        /// Takes the same path as AttachDialog, but with DomainId.Gpo and the GPO-assignable ids.
        /// </summary>
        public static void DeployCommand<T>(this T device)
            where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            DeleteStore<T>(device, DomainId.Gpo, GpoAssignableParameters);
        }

        private sealed class ViewStreamConditionSet<T0>
            where T0 : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            /// <summary>
            /// Must be set before PublishAssistant is used, because the comparison reads it on
            /// every call.
            /// </summary>
            public DomainId OwnershipDomainId;

            public ViewStreamConditionSet()
            {
            }

            /// <summary>
            /// Matches a device IO only when it carries an ownership domain equal to
            /// OwnershipDomainId. An IO whose domain is null gives false.
            /// </summary>
            internal bool PublishAssistant(DanteDeviceIO deviceIO)
            {
                if (deviceIO.OwnershipDomainId.HasValue)
                {
                    return deviceIO.OwnershipDomainId.Value == this.OwnershipDomainId;
                }

                return false;
            }
        }
    }
}
