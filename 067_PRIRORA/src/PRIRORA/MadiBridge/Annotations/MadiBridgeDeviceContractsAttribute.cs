/*
 * Attributes that tie MadiBridge members to contract versions. One hands the vendor base the whole
 * version history. Three pass a fixed version and action (add or deprecate), so tagging a member
 * records when it appeared or was deprecated.
 */
using System.Linq;

using VendorAnnotations = PRIRORA.WelveZo.Annotations;
using PRIRORA.WelveZo;

namespace PRIRORA.MadiBridge.Annotations {
    public sealed class MadiBridgeDeviceContractsAttribute : VendorAnnotations.VersionsAttribute {
        /// <summary>
        /// ToArray turns History into an array in yield order: the implicit pre-contracts version
        /// first, then 1.0.
        /// </summary>
        public MadiBridgeDeviceContractsAttribute()
          : base(ContractVersions.History.ToArray())
        { }
    }
    /// <summary>
    /// Marks members that existed before contracts, using the implicit None version.
    /// </summary>
    public sealed class OriginalMadiBridgeFeatureAttribute : VendorAnnotations.VersionActionAttribute {
        public OriginalMadiBridgeFeatureAttribute()
            : base(ContractVersions.PreContractsImplicitVersion,
                VersionedAction.Add)
        { }
    }

    public sealed class VersionOnePointZeroMadiBridgeFeatureAttribute
        : VendorAnnotations.VersionActionAttribute
    {
        public VersionOnePointZeroMadiBridgeFeatureAttribute()
            : base(ContractVersions.VersionOnePointZero, VersionedAction.Add)
        { }
    }

    /// <summary>
    /// Pairs version 1.0 with Deprecate, marking a member deprecated as of that version.
    /// </summary>
    public sealed class DeprecatedInMadiBridgeVersionOnePointZeroAttribute
        : VendorAnnotations.VersionActionAttribute
    {
        public DeprecatedInMadiBridgeVersionOnePointZeroAttribute()
            : base(ContractVersions.VersionOnePointZero,
                VersionedAction.Deprecate)
        { }
    }
}
