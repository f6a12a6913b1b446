/*
 * Marks a target as added in contract version 3.0, excluding assemblies and events. Its
 * constructor is internal, so the attribute can be applied only where internals are visible.
 */
using System;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.SB_16_12.Annotations {
    [AttributeUsage(~(AttributeTargets.Assembly | AttributeTargets.Event))]
    public sealed class VersionThreePointZeroStageBoxFeatureAttribute : VersionActionAttribute
    {
        internal VersionThreePointZeroStageBoxFeatureAttribute()
            : base(ContractVersions.VersionThreePointZero, VersionedAction.Add) {
        }
    }
}
