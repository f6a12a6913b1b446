using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.SB_32_24.Annotations
{
    public sealed class InitialVersionFeatureAttribute : VersionActionAttribute
    {
        /// <summary>
        /// Marks a feature as present from contract 1.0, added (VersionedAction.Add) at that version, so older
        /// contracts lack it.
        /// </summary>
        public InitialVersionFeatureAttribute() : base(ContractVersions.VersionOnePointZero, VersionedAction.Add)
        {
        }
    }
}
