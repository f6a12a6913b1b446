/*
 * Gives builders that host both device parameters and Dante device IO two extension methods, each
 * handing LoadEditor a domain and a fixed list of parameter ids, and adds a builder for diagnostic
 * events. The id lists are computed once, at type initialization, from attributes on
 * DeviceParameterId members.
 */
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal static partial class PluginInfo
    {
        /// <summary>
        /// Keeps only the enum members whose ChannelOwnershipMacroAttribute value is non-null, in
        /// the order GetFromEnumEntries yields them.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipParameterIds =
            AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where(
                p => p.Value != null).Select(p => p.Key).ToArray();

        private static readonly DeviceParameterId[] gpoOwnershipParameterIds =
            AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>().Where(
                p => p.Value != null).Select(p => p.Key).ToArray();

        public static void CopyResource<TDeviceIoBuilder>(this TDeviceIoBuilder deviceIoBuilder)
            where TDeviceIoBuilder : IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            // Metering is paired with the channel ownership ids here and SnakeCache with the GPO
            // ids in CheckPath; swapping either pairing changes which parameters LoadEditor
            // receives for that domain.
            LoadEditor(deviceIoBuilder, DomainId.Metering, channelOwnershipParameterIds);
        }

        public static void CheckPath<TDeviceIoBuilder>(this TDeviceIoBuilder deviceIoBuilder)
            where TDeviceIoBuilder : IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            LoadEditor(deviceIoBuilder, DomainId.SnakeCache, gpoOwnershipParameterIds);
        }
    }

    internal sealed class VectorTree
        : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public VectorTree(ResourceImporter resourceImporter)
            : base(resourceImporter)
        {
        }

        /// <summary>
        /// Each event gets the ParameterRangeBuilder from the Resources held by the base.
        /// </summary>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot, this.Resources.ParameterRangeBuilder);
        }
    }
}
