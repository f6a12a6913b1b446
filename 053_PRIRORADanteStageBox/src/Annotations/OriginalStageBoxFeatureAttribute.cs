using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// Indicates that this feature is the original stagebox feature and has nothing to
    /// do with device contracts
    /// </summary>
    public sealed class OriginalStageBoxFeatureAttribute : VersionActionAttribute
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public OriginalStageBoxFeatureAttribute()
            : base(ContractVersions.PreContractsImplicitVersion, VersionedAction.Add)
        {
        }
    }
}
