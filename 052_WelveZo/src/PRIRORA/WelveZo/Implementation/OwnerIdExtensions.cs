using System;
using System.Linq;
using SolteRen;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Extension methods for manipulating owner IDs.
    /// </summary>
    public static class OwnerIdExtensions
    {
        /// <summary>
        /// Converts from an <see cref="InstanceId"/> to an <see cref="OwnerId"/>.
        /// </summary>
        /// <param name="instanceId">Dante instance ID.</param>
        /// <returns>The corresponding <see cref="OwnerId"/> instance.</returns>
        public static OwnerId ToOwnerId(this InstanceId instanceId)
        {
            // A null instance, null device ID or null byte array all end up returning null instead
            // of throwing.
            var deviceIdVal = instanceId?.DanteDeviceId?.Bytes;
            // The bytes are reversed so that BitConverter, which reads in machine order, turns the
            // big-endian device ID into its numeric value; at least eight bytes are needed or
            // ToUInt64 throws.
            var idBytes = deviceIdVal?.Reverse().ToArray();
            return idBytes != null ? new OwnerId(BitConverter.ToUInt64(idBytes, 0)) : null;
        }
    }
}
