/*
 * Hands VersionsAttribute every version yielded by ContractVersions.History, which are 2.0 and
 * then 3.0. It can be applied to any target except menus.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.SB_16_12.Annotations {
    [ExcludeFromCodeCoverage]
    [AttributeUsage(~ApplyTo.Menus)]
    public sealed class DeviceContractsAttribute : VersionsAttribute {
        public DeviceContractsAttribute()
            : base(ContractVersions.History.ToArray()) { }
    }
    
}
