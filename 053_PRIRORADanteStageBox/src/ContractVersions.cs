using System.Collections.Generic;

using PRIRORA.WelveZo;

using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.DanteStageBox
{
    /// <summary>
    /// Provides a set of contract versions for use in Device implementations.
    /// </summary>
    /// <remarks>
    /// Note to Stagebox developers: if a new version needs to be added, then 
    /// edit the csproj file in the VendorMultiContract solution directory. Replace the existing DeviceUniqueContract element with the DeviceMultiContract element.
    /// Further documentation on how to use new-style contracts is available on the confluence documentation
    /// </remarks>
    public static class ContractVersions
    {
        /// <summary>
        /// Tempest contract support was released in Dante Controller 3.7.2.3. Enabled 
        /// Stagebox controllers use the "score" reported by the device service for 
        /// vendor specific features. These controllers will be absent the "scr" key which
        /// is used to flag contract versions. Contract version one is implied.
        /// </summary>
        public static readonly Version PreContractsImplicitVersion = Version.None;

        /// <summary>
        /// This frozen version represents the initial Stagebox contract version. Version one.
        /// </summary>
        public static readonly Version VersionOnePointZero = new Version(1, 0);

        /// <summary>
        /// This frozen version was used for some time before a non-backwards breaking change
        /// involving renaming of existing attributes was made. The other key to note about
        /// this version is that Channel and Mixer active flags as well as Mixer mute state was
        /// removed from the contract and these controls are presented as artificial controls 
        /// within the Stageboxes implementation.
        /// </summary>
        public static readonly Version VersionOnePointOne = new Version(1, 1);

        /// <summary>
        /// Replacement attributes for all existing attributes were introduced in this version. Also,
        /// gain compensating trim, which now uses the new DecibelRange model is introduced alongside
        /// the new attribute DecibelRange support attributes. Please update the default attributes
        /// on Mobile and Sidecar for all attributes that received a new name. These changes should
        /// remove deprecation warnings in the diagnostic tools reports.
        /// </summary>
        public static readonly Version VersionTwoPointZero = new Version(2, 0);

        /// <summary>
        /// Gets an enumerable version history suitable for passing to the <see cref="StageBoxDeviceContractsAttribute"/> constructor.
        /// </summary>
        public static IEnumerable<Version> History
        {
            // This is an iterator, so every read of History runs it again and returns a new
            // sequence of the same four versions.
            get
            {
                // Versions are kept oldest first, starting with the implicit pre-contract version.
                // StageBoxDeviceContractsAttribute copies this sequence with ToArray, so each new
                // version needs its own field above and a yield appended after the last one.
                yield return PreContractsImplicitVersion;
                yield return VersionOnePointZero;
                yield return VersionOnePointOne;
                yield return VersionTwoPointZero;
            }
        }
    }
}
