/*
 * Marks a feature as added at contract 3.0; its constructor is internal, so only this assembly can
 * apply the attribute.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.SB_32_24.Annotations
{
    public sealed class VersionThreePointZeroStageBoxFeatureAttribute : VersionActionAttribute
    {
        internal VersionThreePointZeroStageBoxFeatureAttribute() : base(ContractVersions.VersionThreePointZero,
            VersionedAction.Add)
        {
        }
    }
}
