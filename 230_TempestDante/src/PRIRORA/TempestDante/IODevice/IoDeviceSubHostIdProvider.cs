/*
 * Builds the sub-host id provider named "IoDevice" by mapping each named member of the SubHostId
 * enum from its name to its numeric value.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.SolraLor.Domains;
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     SubHostIdProvider builder.
    /// </summary>
    public static class IoDeviceSubHostIdProvider
    {
        /// <summary>
        /// Builds the SubHostIdProvider.
        /// </summary>
        /// <returns>SubHostIdProvider.</returns>
        public static SubHostIdProvider Build()
        {
            var subHostIds = new Dictionary<string, ushort>();
            // Enum.GetValues yields the enum's values, so the dictionary holds one entry per
            // value, keyed by the name Enum.GetName gives back.
            foreach (var subHostId in (SubHostId[])Enum.GetValues(typeof(SubHostId)))
            {
                var subHostIdFriendlyName = Enum.GetName(typeof(SubHostId), subHostId);
                if (!string.IsNullOrEmpty(subHostIdFriendlyName))
                {
                    // Each value is stored as a ushort.
                    subHostIds.Add(subHostIdFriendlyName, (ushort)subHostId);
                }
            }

            return new SubHostIdProvider("IoDevice", subHostIds);
        }
    }
}
