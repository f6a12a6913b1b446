/*
 * Small capability contracts that processing blocks can implement. They cover switchable usage and
 * gain values with change events, configurable feeds with valid feed points, and a hook run after
 * the other blocks are created. They also cover meter lookup per leg and applying the latest path
 * format tagged with the kind of change.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Describes the meter behaviour of a meter generic function.
    /// </summary>
    public enum MeterFormatBehaviour
    {
        MasterMeter,
        SlaveMeter,
        StandaloneMeter,
        SiblingFormatted
    }

    public interface ISwitchableUsage
    {
        bool InUse { get; }
        event System.EventHandler InUseChanged;
    }
    
    public interface IHasConfigurableFeed
    {
        IReadOnlyList<BusFeedPoint> ValidFeedPoints { get; }
        void UpdateFeedSource();
        AutoSection AutoSection { get; }
        FileStorageCategory FileStorageCategory { get; }
    }
    
    public interface IGainReporter
    {
        double Gain { get; }
        event System.EventHandler GainChanged;
    }
    
    public interface IInitUsesOtherBlocks
    {
        void OnOtherBlocksCreated();
    }

    public interface IProvidesDspMeters
    {
        /// <summary>
        /// The nullable result lets an implementer report that there is no entry for a given meter
        /// index and leg.
        /// </summary>
        MeterEntry? GetMeterEntry(int meterIndex, int legNumber);
    }

    public interface IAppliesPathFormat
    {
        void ApplyLatestFormat(AudioUtils.FormatChangeType formatChangeOrigin);
    }
}
