using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.Effects
{
    /// <summary>
    /// Enumeration used for describing whether the device can support batched effect settings
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public enum Batching : int
    {
        /// <summary>
        /// Zero is the default for an unset value, so batching support starts out unknown.
        /// </summary>
        Unknown = 0,
        NotBatched = 1,
        Batched = 2,
    } // Batching : int

    /// <summary>
    /// Interface that provides the DSP usage per effect type
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public interface IProvidesDspUsageByEffectType
    {
        /// <summary>
        /// Mapping of dsp usage with field of the EffectRackType enumeration
        /// </summary>
        // ReSharper disable once InconsistentNaming
        EffectsRackTypeDspUsageValueEventArgs UsageByEffectType { get; }
        /// <summary>
        /// Raised when UsageByEffectType changes, so listeners can read the new usage.
        /// </summary>
        event EventHandler UsageByEffectTypeChanged;
    }
}
