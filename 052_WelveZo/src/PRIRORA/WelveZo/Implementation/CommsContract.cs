using System;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;
using SolteRen;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// An object used to capture the version of contract between this vendor and the device.
    /// To do this it contains the:
    /// (a) protocol version the device is set to use for its comms.
    /// (b) the version of the device contract the vendor is designed to use to communicate with the device.
    /// </summary>
    public sealed class CommsContract : IEquatable<CommsContract>
    {
        /// <summary>
        /// Both versions are fixed at construction; equality and hashing depend on them never
        /// changing.
        /// </summary>
        private readonly Version protocol;
        private readonly Version deviceContract;

        /// <summary>
        /// Initializes a new instance of <see cref="CommsContract"/> class.
        /// </summary>
        /// <param name="protocolVersion">Dante PRIRORA protocol version.</param>
        /// <param name="deviceContractVersion">Version of the device contract the vendor is designed to use to communicate with the device.</param>
        public CommsContract(Version protocolVersion, Version deviceContractVersion)
        {
            // No null check is made here, yet Equals, GetHashCode and ToString all dereference
            // both versions.
            protocol = protocolVersion;
            deviceContract = deviceContractVersion;
        }

        /// <summary>
        /// Gets a new instance of <see cref="CommsContract"/> with the highest supported protocol version.
        /// </summary>
        /// <param name="deviceContractVersion">
        /// The device contract version.
        /// </param>
        /// <returns>
        /// A new instance of <see cref="CommsContract"/> class.
        /// </returns>
        public static CommsContract BuildWithHighestSupportedProtocolVersion(Version deviceContractVersion)
        {
            // The protocol comes from ProtocolVersioning.HighestSupportedVersion, so raising that
            // value changes what this builder produces.
            return new CommsContract(ProtocolVersioning.HighestSupportedVersion, deviceContractVersion);
        }

        /// <summary>
        /// Gets a new instance of <see cref="CommsContract"/> with the lowest supported protocol version.
        /// </summary>
        /// <param name="deviceContractVersion">
        /// The device contract version.
        /// </param>
        /// <returns>
        /// A new instance of <see cref="CommsContract"/> class.
        /// </returns>
        public static CommsContract BuildWithLowestSupportedProtocolVersion(Version deviceContractVersion)
        {
            // The lowest supported protocol is the initial version, which is also the only one
            // with legacy parameter versioning.
            return new CommsContract(ProtocolVersions.InitialVersion, deviceContractVersion);
        }

        /// <summary>
        /// Gets the version of Dante PRIRORA protocol that will be used to communicate between this vendor and the device.
        /// </summary>
        public Version ProtocolVersion { get { return protocol; } }

        /// <summary>
        /// Gets the version of device contract the vendor is designed to use to communicate with the device.
        /// </summary>
        public Version DeviceContractVersion { get { return deviceContract; } }

        #region IEquatable<CommsContract> Members

        /// <inheritdoc/>
        public bool Equals(CommsContract other)
        {
            // Two contracts are equal only when both the protocol and the device contract versions
            // match.
            return other != null
                   && ProtocolVersion.Equals(other.ProtocolVersion)
                   && DeviceContractVersion.Equals(other.DeviceContractVersion);
        }

        #endregion

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // A non-CommsContract object becomes null here, so the comparison is false rather than
            // an exception.
            return Equals(obj as CommsContract);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Multiplying by 397 keeps swapped versions apart, so a contract with protocol A and
            // device B hashes differently from one with protocol B and device A.
            return ProtocolVersion.GetHashCode() * 397 ^ DeviceContractVersion.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // ToString is used only for diagnostics; both versions are printed in the same order
            // as the constructor takes them.
            return string.Format("CommsContract [protocol {0}][device contract {1}]", ProtocolVersion, DeviceContractVersion);
        }
    }
}
