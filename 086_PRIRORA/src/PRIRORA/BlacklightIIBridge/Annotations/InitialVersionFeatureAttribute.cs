using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.BlacklightIIBridge.Annotations
{
    /// <summary>Marks device and/or method as supported in the initial version of device contract.</summary>
    public sealed class InitialVersionFeatureAttribute : VersionActionAttribute
    {
        /// <summary>
        /// Internal so only this assembly can mark features as added in version 2.0.
        /// </summary>
        internal InitialVersionFeatureAttribute()
            : base(ContractVersions.VersionTwoPointZero, VersionedAction.Add)
        {
        }
    }
}
