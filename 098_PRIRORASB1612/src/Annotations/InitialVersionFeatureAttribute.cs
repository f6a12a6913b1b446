/*
 * Marks a target as added in contract version 2.0 by passing VersionTwoPointZero with
 * VersionedAction.Add to VersionActionAttribute. Assemblies and events are the excluded targets.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.SB_16_12.Annotations {
    [AttributeUsage(~(AttributeTargets.Assembly | AttributeTargets.Event))]
    [ExcludeFromCodeCoverage]
    public sealed class InitialVersionFeatureAttribute : VersionActionAttribute {
        //target all enums, fields, members, parameters
        public InitialVersionFeatureAttribute()
            : base(ContractVersions.VersionTwoPointZero, VersionedAction.Add) { }
    }
}
