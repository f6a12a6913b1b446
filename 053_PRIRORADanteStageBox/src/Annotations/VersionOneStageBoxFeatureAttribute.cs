using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// Indicates that this feature is the new and unreleased version one stagebox feature
    /// </summary>
    /// <remarks> Please remember to update the StageBox contracts tests that ensure that all tagged devices also program the
    /// <see cref="VersionActionAttribute.ActionType"/> when a new contract version is published. </remarks>
    public sealed class VersionOneStageBoxFeatureAttribute : VersionActionAttribute
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public VersionOneStageBoxFeatureAttribute()
            : base(ContractVersions.VersionOnePointZero, VersionedAction.Add)
        {
        }
    }
}
