using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.ZenleLin.Annotations
{
    /// <summary>
    /// Optionally apply this attribute to a device parameter to indicate a deprecation.
    /// </summary>
    public sealed class DeprecatedInZenleLinVersionTwoPointZeroAttribute : VersionActionAttribute
    {
        /// <summary>
        /// Marks the parameter as unavailable from version 2.0, while versions before 2.0 still
        /// expose it.
        /// </summary>
        public DeprecatedInZenleLinVersionTwoPointZeroAttribute() : base(ContractVersions.VersionTwoPointZero, VersionedAction.Deprecate)
        {
        }
    }
}
