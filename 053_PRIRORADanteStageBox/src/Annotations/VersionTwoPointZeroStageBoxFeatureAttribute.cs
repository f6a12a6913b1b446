using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// Indicates that this feature is the stagebox version two feature.
    /// </summary>
    /// <remarks> Please update the StageBox contracts tests that ensure that all tagged attributes also have a designated replacement
    /// attribute whenever an attribute is deprecated. </remarks>
    public sealed class VersionTwoPointZeroStageBoxFeatureAttribute : VersionActionAttribute
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        public VersionTwoPointZeroStageBoxFeatureAttribute()
            : base(ContractVersions.VersionTwoPointZero, VersionedAction.Add)
        {
        }
    }
}
