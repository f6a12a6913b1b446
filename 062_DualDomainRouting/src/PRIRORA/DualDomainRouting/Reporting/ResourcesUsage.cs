namespace PRIRORA.DualDomainRouting.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolraLor;
    using UtilsLib;
    /// <summary>
    /// Class for reporting on bandwidth usage in DDR-equipped devices, broken down by
    /// Dante signal flow direction.
    /// </summary>
    public sealed class ResourcesUsage : IEquatable<ResourcesUsage>
    {
        /// <summary>
        /// Only these two directions are reported; every instance carries an entry for each, so
        /// printed tables always show two rows.
        /// </summary>
        private static readonly HashSet<SignalFlows> danteDirections = new HashSet<SignalFlows>(new[]
        {
            SignalFlows.Rx,
            SignalFlows.Tx,
        });

        /// <summary>
        /// Shared all-default map backing None; it is never exposed directly, since the public
        /// getter returns a copy.
        /// </summary>
        private static readonly Dictionary<SignalFlows, BandwidthUsage> usageByDirection = danteDirections.ToDictionary(direction => direction, direction => default(BandwidthUsage));

        private readonly Dictionary<SignalFlows, BandwidthUsage> bandwidthUsageByDanteDirection;

        private ResourcesUsage() => bandwidthUsageByDanteDirection = usageByDirection;

        internal ResourcesUsage(Dictionary<SignalFlows, BandwidthUsage> bandwidthUsageByDanteDirection)
        {
            // Copies the caller's map so later changes to it cannot alter this instance.
            var localBandwidthUsageByDanteDirection = new Dictionary<SignalFlows, BandwidthUsage>(bandwidthUsageByDanteDirection);
            // Fills absent directions with default usage so lookups by any Dante direction never
            // miss.
            foreach (var direction in danteDirections)
            {
                if (!localBandwidthUsageByDanteDirection.ContainsKey(direction))
                {
                    localBandwidthUsageByDanteDirection[direction] = default;
                }
            }

            this.bandwidthUsageByDanteDirection = localBandwidthUsageByDanteDirection;
        }

        /// <summary>
        /// Gets no resources usage.
        /// </summary>
        public static readonly ResourcesUsage None = new ResourcesUsage();

        /// <summary>
        /// Gets a mapping of Dante signal flow direction to the corresponding instance of
        /// <see cref="BandwidthUsage"/>.
        /// </summary>
        public Dictionary<SignalFlows, BandwidthUsage> BandwidthUsageByDanteDirection => new Dictionary<SignalFlows, BandwidthUsage>(bandwidthUsageByDanteDirection);

        /// <summary>
        /// Combines the specified resources usages, direction by direction.
        /// </summary>
        /// <param name="usages">A collection of the resources usages.</param>
        /// <returns>An instance of <see cref="ResourcesUsage"/> representing the
        /// combined usage.</returns>
        internal static ResourcesUsage Combine(IEnumerable<ResourcesUsage> usages)
        {
            PriroraAssert.Assert(usages != null, "resourcesUsages is null");
            // Flattens every usage's pairs, groups them by direction and folds each group into one
            // value; an empty input still yields both directions at default.
            return new ResourcesUsage(usages
                .SelectMany(usage => usage.BandwidthUsageByDanteDirection)
                .GroupBy(pair => pair.Key)
                .ToDictionary(group => group.Key, group => group.Select(pair => pair.Value).GetTotalBandwidthUsage()));
        }

        /// <inheritdoc/>
        public bool Equals(ResourcesUsage other)
        {
            if (other == null)
            {
                return false;
            }

            // Reference shortcut; this compares references because the equality operator is not
            // overloaded here.
            if (other == this)
            {
                return true;
            }

            // Checks only the other instance's keys against this one's; both always hold the two
            // Dante directions, so the key sets match unless a caller supplied extra keys.
            return other.bandwidthUsageByDanteDirection.All(HasEqualUsage);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.bandwidthUsageByDanteDirection
                .Select(pair => $"{pair.Key}: {pair.Value}")
                .AsString(false);
        }

        private bool HasEqualUsage(KeyValuePair<SignalFlows, BandwidthUsage> pair)
        {
            // Throws if the other instance holds a key this one lacks.
            return this.bandwidthUsageByDanteDirection[pair.Key].Equals(pair.Value);
        }
    }
}
