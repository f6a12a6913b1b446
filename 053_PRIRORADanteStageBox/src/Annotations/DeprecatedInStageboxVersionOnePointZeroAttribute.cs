using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// Indicates that this attribute is deprecated in StageBox version one point zero.
    /// </summary>
    /// <remarks> Please remember to update the StageBox contracts tests that ensure that all tagged attributes also have a designated replacement
    /// attribute whenever an attribute is deprecated. </remarks>
    public sealed class DeprecatedInStageboxVersionOnePointZeroAttribute : VersionActionAttribute
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public DeprecatedInStageboxVersionOnePointZeroAttribute()
            : base(ContractVersions.VersionOnePointZero, VersionedAction.Deprecate)
        {
        }
    }
}
