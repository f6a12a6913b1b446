/*
 * Hands every version in ContractVersions.History, now 1.0, 2.0 and 3.0, to the base versions
 * attribute as an array.
 */
using System.Linq;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.SB_32_24.Annotations
{
    public sealed class DeviceContractsAttribute : VersionsAttribute
    {
        public DeviceContractsAttribute()
            : base(ContractVersions.History.ToArray())
        {
        }
    }
}
