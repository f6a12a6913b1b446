using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.ZenleLin.Annotations
{
    /// <summary>
    /// Optionally apply this attribute to a device parameter to indicate version 2.0 of the contract has introduced it.
    /// </summary>
    public sealed class VersionTwoPointZeroZenleLinFeatureAttribute : VersionActionAttribute
    {
        /// <summary>
        /// Ties the parameter to version 2.0 with the Add action, marking where it was
        /// introduced.
        /// </summary>
        public VersionTwoPointZeroZenleLinFeatureAttribute() : base(ContractVersions.VersionTwoPointZero, VersionedAction.Add)
        {
        }
    }
}
