using PRIRORA.SolraLor.Groups;
using PRIRORA.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Provides access to <see cref="GroupingID"/> instances using a pseudo one-to-many relationship.
    /// </summary>
    public sealed class DefaultDeviceGroupingIdsProvider : IProvidesGroupingIds
    {
        /// <summary>
        /// The private constructor keeps Instance as the only instance.
        /// </summary>
        private DefaultDeviceGroupingIdsProvider() { }

        /// <summary>
        /// Gets the default <see cref="GroupingID"/> instance.
        /// </summary>
        public static readonly GroupingID DefaultGroupingId = new GroupingID("Network IO");

        /// <summary>
        /// The singleton instance of this type.
        /// </summary>
        private static readonly DefaultDeviceGroupingIdsProvider _instance = new DefaultDeviceGroupingIdsProvider();

        /// <summary>
        /// Gets the singleton instance of this type.
        /// </summary>
        public static DefaultDeviceGroupingIdsProvider Instance => _instance;

        /// <inheritdoc />
        public GroupingID GetGroupingId(DeviceOrigin deviceOrigin) => DefaultGroupingId;
    }
}
