using System;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Utility class for reasoning about protocol versions and their capabilities.
    /// </summary>
    public static class ProtocolVersioning
    {
        /// <summary>
        /// The highest version number that this vendor version understands.
        /// </summary>
        public static readonly Version HighestSupportedVersion = ProtocolVersions.VersionOneDotFour;

        /// <summary>
        /// Determines if the <paramref name="protocolVersion"/> supports device contract versioning.
        /// Protocol version 1.* headers are amended to include a device contract version field in
        /// place of a reserved field.
        /// </summary>
        /// <param name="protocolVersion">Version to assess for device contract version support.</param>
        /// <returns>
        /// A value indicating whether the specified <paramref name="protocolVersion"/> supports device contract versioning.
        /// </returns>
        public static bool VersionHasDeviceContractVersioning(Version protocolVersion)
        {
            // Every major version from 1 on carries a device contract version field in its header;
            // version 0 carries none.
            return protocolVersion.Major >= 1;
        }

        /// <summary>
        /// Determines if this protocol version is at least one that we can comprehend and interpret.
        /// </summary>
        /// <param name="protocolVersion">The protocol version to consider.</param>
        /// <returns>
        /// <c>True</c> if the <paramref name="protocolVersion"/> is recognised and interpretable.
        /// </returns>
        public static bool VersionIsComprehensible(Version protocolVersion)
        {
            // Only the major part is compared, so any minor version under a known major counts as
            // comprehensible, even when higher than HighestSupportedVersion.
            return HighestSupportedVersion.Major >= protocolVersion.Major;
        }

        /// <summary>
        /// Determines if the <paramref name="protocolVersion"/> has legacy parameter versioning.
        /// </summary>
        /// <param name="protocolVersion">Version to assess for legacy parameter versioning.</param>
        /// <returns>
        /// A value indicating whether the specified <paramref name="protocolVersion"/> has legacy parameter versioning.
        /// </returns>
        public static bool VersionHasLegacyParameterVersioning(Version protocolVersion)
        {
            // The exact value must match, so no other version, including other minors of the same
            // major, is treated as legacy.
            return protocolVersion.Equals(ProtocolVersions.InitialVersion);
        }
    }
}
