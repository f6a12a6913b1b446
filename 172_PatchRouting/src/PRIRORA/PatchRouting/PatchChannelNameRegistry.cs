/*
 * Holds user display names for patch channels in two maps, one for per-channel and one for
 * per-dry-channel regularity, reached through a lazily created shared instance. The getter and the
 * setter both pick their map through GetNameList, so any other regularity finds no map: reads
 * return null and writes are dropped. IsValidPatchRegularity tests against the same two
 * regularities.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.PatchRouting
{
    public class PatchChannelNameRegistry
    {
        private const AssignerRegularity PrimaryPatchRegularity = AssignerRegularity.PerChan;
        private const AssignerRegularity SecondaryPatchRegularity = AssignerRegularity.PerDryChan;

        private static readonly Lazy<PatchChannelNameRegistry> instance = 
            new Lazy<PatchChannelNameRegistry>();

        public static PatchChannelNameRegistry Instance => instance.Value;

        private readonly Dictionary<int, string> primaryNames =
            new Dictionary<int, string>();

        private readonly Dictionary<int, string> secondaryNames =
            new Dictionary<int, string>();

        public PatchChannelNameRegistry()
        {
        }

        public bool IsValidPatchRegularity(AssignerRegularity regularity)
        {
            return regularity.Equals(PrimaryPatchRegularity) || regularity.Equals(SecondaryPatchRegularity);
        }

        public string GetDisplayNameForChannel(int channel, AssignerRegularity regularity)
        {
            Dictionary<int, string> nameList = 
                GetNameList(regularity);

            if (nameList == null)
            {
                return null;
            }

            // A channel that was never named also returns null, the same result as an unsupported
            // regularity, so callers cannot tell the two cases apart.
            if (nameList.TryGetValue(channel, out string name))
            {
                return name;
            }

            return null;
        }

        public void AddOrUpdateDisplayNameForChannel(int channel, AssignerRegularity regularity, string name)
        {
            Dictionary<int, string> nameList = GetNameList(regularity);

            if (nameList == null)
            {
                return;
            }

            // Writes are also dropped when AssignerRegularityHelper.IsRegularValid rejects the
            // channel for this regularity; otherwise any existing name for the channel is
            // replaced.
            if (!AssignerRegularityHelper.IsRegularValid(regularity, channel))
            {
                return;
            }

            nameList[channel] = name;
        }

        private Dictionary<int, string> GetNameList(AssignerRegularity regularity)
        {
            if (regularity.Equals(PrimaryPatchRegularity))
            {
                return primaryNames;
            }

            if (regularity.Equals(SecondaryPatchRegularity))
            {
                return secondaryNames;
            }

            return null;
        }
    }
}
