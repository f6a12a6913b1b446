using System.Linq;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.BlacklightIIBridge.Annotations
{
    /// <summary>Marks the device contract and supported contract versions that this surface supports.</summary>
    public sealed class DeviceContractsAttribute : VersionsAttribute
    {
        /// <summary>
        /// Supports every version listed in the contract history, so adding a version there extends
        /// this attribute.
        /// </summary>
        public DeviceContractsAttribute()
            : base(ContractVersions.History.ToArray())
        {
        }
    }
}
