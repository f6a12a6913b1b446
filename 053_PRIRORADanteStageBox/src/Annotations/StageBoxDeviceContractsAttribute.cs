using System.Linq;

using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// Identifies a class that represents a Dante Stagebox that is complient with the a StageBox version.
    /// </summary>
    public sealed class StageBoxDeviceContractsAttribute : VersionsAttribute
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        public StageBoxDeviceContractsAttribute()
            : base(ContractVersions.History.ToArray())
        {
        }
    }
}
