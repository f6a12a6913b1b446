/*
 * Translates raw HC device sample rate ids into SampleRate values through one lookup table.
 * MenuToken.ToSampleRate casts the incoming integer to PartitionProvider and calls ReplaceDomain.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Maps raw HC device sample rate ids to sample rates
    /// </summary>
    static class ResourceSerializer
{
    /// <summary>
    /// Two entries map to Flags and Fields rather than to a rate.
    /// </summary>
    private static readonly Dictionary<PartitionProvider, SampleRate> SampleRates =
        new Dictionary<PartitionProvider, SampleRate>
        {
            {PartitionProvider.captionID, SampleRate.None},
            {PartitionProvider.parentUri, SampleRate.Rate441},
            {PartitionProvider.namesMap, SampleRate.Rate48},
            {PartitionProvider.lastManager, SampleRate.Rate882},
            {PartitionProvider.valuesList, SampleRate.Rate96},
            {PartitionProvider.rootVersion, SampleRate.Rate192},
            {PartitionProvider.timerLength, SampleRate.Rate384},
            {PartitionProvider.lastTimer, SampleRate.Rate768},
            {PartitionProvider.rootLog, SampleRate.Flags},
            {PartitionProvider.firstAddress, SampleRate.Fields}
        };

    /// <summary>
    /// Returns false for any raw id not in the table and leaves sampleRate at its default; the
    /// caller then logs the id and uses SampleRate.None.
    /// </summary>
    public static bool ReplaceDomain(
        this PartitionProvider rawRate, out SampleRate sampleRate)
        {
            return SampleRates.TryGetValue(rawRate, out sampleRate);
        }
    }
}
