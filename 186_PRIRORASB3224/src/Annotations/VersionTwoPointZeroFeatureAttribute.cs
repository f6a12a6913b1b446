/*
 * Marks a feature as added at contract 2.0, the same way the 1.0 attribute marks version 1.0
 * features.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.SB_32_24.Annotations
{
    public sealed class VersionTwoPointZeroFeatureAttribute : VersionActionAttribute
    {
        public VersionTwoPointZeroFeatureAttribute() : base(ContractVersions.VersionTwoPointZero,
            VersionedAction.Add)
        {
        }
    }
}
