using System.Linq;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.ZenleLin.Annotations
{
    /// <summary>
    /// Optionally apply this attribute to the concrete device implementation, defining the contract versions that the code supports.
    /// </summary>
    public sealed class ZenleLinDeviceContractsAttribute : VersionsAttribute
    {
        /// <summary>
        /// The supported versions are copied from the History at construction, so any version added
        /// there is included automatically.
        /// </summary>
        public ZenleLinDeviceContractsAttribute() : base(ContractVersions.History.ToArray())
        {
        }
    }
}
