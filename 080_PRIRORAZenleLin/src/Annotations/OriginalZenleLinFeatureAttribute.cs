using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.ZenleLin.Annotations
{
    /// <summary>
    /// Optionally apply this attribute to a device parameter to indicate version interactions.
    /// </summary>
    public sealed class OriginalZenleLinFeatureAttribute : VersionActionAttribute
    {
        /// <summary>
        /// Ties the parameter to the pre-contract implicit version with the Add action, so no
        /// version limits its availability.
        /// </summary>
        public OriginalZenleLinFeatureAttribute() : base(ContractVersions.PreContractsImplicitVersion, VersionedAction.Add)
        {
        }
    }
}
