using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels
{
    /// <summary>
    /// Provides the summary DSP usage for the current rack type.
    /// </summary>
    public interface IProvidesDspUsageByEffectType
    {
        /// <summary>
        /// Fires whenever <see cref="IProvidesDspUsageByEffectType.UsageByEffectType"/> changes.
        /// </summary>
        event EventHandler UsageByEffectTypeChanged;

        /// <summary>
        /// Read after UsageByEffectTypeChanged to get the latest summary.
        /// </summary>
        EffectsRackTypeDspUsageValueEventArgs UsageByEffectType { get; }
    }
}
