/*
 * Finds a partition's channels and applies settings to them by position in one flattened list that
 * spans all hosted cards. The first group of methods returns the channel objects for each kind.
 * The ExtractToolbar-based group returns each channel's current settings snapshot. CleanTeltanex
 * and CleanReference route incoming settings through the four typed apply methods, which find a
 * channel with ChangeNetwork and call its AllocateStub. Positions count across cards in
 * HostedIOCards order, so a channel's index depends on how many channels of that kind the earlier
 * cards hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Extension methods that find a partition's ADC, DAC and RENSAVIA input/output channels across all
    /// hosted cards, and apply received settings to them by their position.
    /// </summary>
    public static class SelectionContext {
        /// <summary>
        /// Channels are returned as their ContextLoader base, so callers can read ExitPackage or
        /// call AllocateStub without knowing the concrete channel class.
        /// </summary>
        public static IEnumerable<ContextLoader<PRIRORA.NetworkTypes.IODevice.AdcSettings>> CleanTextFile(this PartitionType partition) {
            return partition.HostedIOCards.SelectMany<DeploymentLoader, ServerList>(card => card.Adcs);
        }
        public static IEnumerable<ContextLoader<PRIRORA.NetworkTypes.IODevice.DacSettings>> UnregisterProcess(this PartitionType partition) {
            return partition.HostedIOCards.SelectMany<DeploymentLoader, ToolboxOptions>(card => card.Dacs);
        }
        public static IEnumerable<ContextLoader<PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings>> Exit(this PartitionType partition) {
            return partition.HostedIOCards.SelectMany<DeploymentLoader, ControlManager>(card => card.RensaviaInputPairs);
        }
        public static IEnumerable<ContextLoader<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings>> ToggleConnection(this PartitionType partition) {
            return partition.HostedIOCards.SelectMany<DeploymentLoader, TreeNodeHelper>(card => card.RensaviaOutputPairs);
        }
        public static IEnumerable<IODevice.FileTable> UncheckAddin(this PartitionType partition) {
            return partition.HostedIOCards.SelectMany<DeploymentLoader, IODevice.FileTable>(card => card.LoadMethod);
        }
        public static IEnumerable<IODevice.FileTable> IncreasePane(this PartitionType partition) {
            return partition.HostedIOCards.SelectMany<DeploymentLoader, IODevice.FileTable>(card => card.SearchTreeNode);
        }
        /// <summary>
        /// Passes the UncheckAddin containers first and the IncreasePane containers second to the
        /// helper, which builds the result from both.
        /// </summary>
        public static IEnumerable<IODevice.FileTable> DisconnectBookmark(this PartitionType partition) {
            IEnumerable<IODevice.FileTable>[] channels = new IEnumerable<IODevice.FileTable>[2];
            channels[0] = UncheckAddin(partition);
            channels[1] = IncreasePane(partition);
            return Utils.ActivatorLayoutPaneSite.LoadMenuItem<IODevice.FileTable>(channels);
        }
        /// <summary>
        /// TakeWhile stops at the first null card, so every card after it is left out, not just the
        /// null one. A card whose selector returns null contributes nothing. Each yielded item is a
        /// channel's ExitPackage, which can be null, since a disposed channel returns null there.
        /// </summary>
        private static IEnumerable<T> ExtractToolbar<T>(this PartitionType partition, Func<DeploymentLoader, IEnumerable<ContextLoader<T>>> selector) {
            return partition.HostedIOCards
                .TakeWhile(card => card != null)
                .Select(card => selector(card) ?? Enumerable.Empty<ContextLoader<T>>())
                .TakeWhile(channels => channels != null)
                .SelectMany(channels => channels.Select(channel => channel.ExitPackage));
        }
        public static IEnumerable<PRIRORA.NetworkTypes.IODevice.AdcSettings> OrderTreeNode(this PartitionType partition) {
            return partition.ExtractToolbar<PRIRORA.NetworkTypes.IODevice.AdcSettings>(card => card.Adcs);
        }
        public static IEnumerable<PRIRORA.NetworkTypes.IODevice.DacSettings> DisableBookmark(this PartitionType partition) {
            return partition.ExtractToolbar<PRIRORA.NetworkTypes.IODevice.DacSettings>(card => card.Dacs);
        }
        public static IEnumerable<PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings> FreeNode(this PartitionType partition) {
            return partition.ExtractToolbar<PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings>(card => card.RensaviaInputPairs);
        }
        public static IEnumerable<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings> FormatIcon(this PartitionType partition) {
            return partition.ExtractToolbar<PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings>(card => card.RensaviaOutputPairs);
        }
        /// <summary>
        /// Flattens the selected channels of all cards and picks the one at index. With two cards
        /// of eight DACs each, index 10 gives the second card's third DAC. An index at or past the
        /// total gives null, and a negative index skips nothing and gives the first channel.
        /// </summary>
        private static T ChangeNetwork<T>(this PartitionType partition, Func<DeploymentLoader, IEnumerable<T>> selector, int index) where T : class {
            return Utils.PaneTokenPaneSite.RebuildNode<DeploymentLoader>(partition.HostedIOCards)
                .SelectMany(card => selector(card) ?? Enumerable.Empty<T>())
                .Skip(index)
                .Take(1)
                .FirstOrDefault();
        }
        /// <summary>
        /// Settings may implement several of these interfaces, and each matching array is applied
        /// in turn, with element i going to flattened channel i. The result only says whether any
        /// interface matched. Each apply's outcome is discarded, so true does not mean every
        /// element found a channel. Null or unrelated settings give false.
        /// </summary>
        public static bool CleanTeltanex(this PartitionType partition, int index, object settings) {
            bool applied = false;
            PRIRORA.NetworkTypes.IODevice.StageBox.IHasAdcSettings adcSettings = settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasAdcSettings;
            if (adcSettings != null) {
                for (int i = 0; i < adcSettings.Adcs.Length; i++) {
                    NavigateActivator(partition, i, adcSettings.Adcs[i]);
                }
                applied = true;
            }
            PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings dacSettings = settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasDacSettings;
            if (dacSettings != null) {
                for (int i = 0; i < dacSettings.Dacs.Length; i++) {
                    HideMemory(partition, i, dacSettings.Dacs[i]);
                }
                applied = true;
            }
            PRIRORA.NetworkTypes.IODevice.StageBox.IHasRensaviaInputPairSettings rensaviaInputSettings = settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasRensaviaInputPairSettings;
            if (rensaviaInputSettings != null) {
                for (int i = 0; i < rensaviaInputSettings.RensaviaInputs.Length; i++) {
                    ExtractPartition(partition, i, rensaviaInputSettings.RensaviaInputs[i]);
                }
                applied = true;
            }
            PRIRORA.NetworkTypes.IODevice.StageBox.IHasRensaviaOutputPairSettings rensaviaOutputSettings = settings as PRIRORA.NetworkTypes.IODevice.StageBox.IHasRensaviaOutputPairSettings;
            if (rensaviaOutputSettings != null) {
                for (int i = 0; i < rensaviaOutputSettings.RensaviaOutputs.Length; i++) {
                    SearchPath(partition, i, rensaviaOutputSettings.RensaviaOutputs[i]);
                }
                applied = true;
            }
            return applied;
        }
        public static bool CleanReference(this PartitionType partition, int index, object settings) {
            // The type tests run in this order and the first match wins. Null settings match none
            // of them and give false.
            if (settings is PRIRORA.NetworkTypes.IODevice.AdcSettings) {
                return NavigateActivator(partition, index, settings as PRIRORA.NetworkTypes.IODevice.AdcSettings);
            }
            if (settings is PRIRORA.NetworkTypes.IODevice.DacSettings) {
                return HideMemory(partition, index, settings as PRIRORA.NetworkTypes.IODevice.DacSettings);
            }
            if (settings is PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings) {
                return ExtractPartition(partition, index, settings as PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings);
            }
            return settings is PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings && SearchPath(partition, index, settings as PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings);
        }
        /// <summary>
        /// Gives false when there is no channel at index; otherwise it returns whatever the
        /// channel's AllocateStub returns. The other three apply methods follow the same rule for
        /// their kinds.
        /// </summary>
        public static bool NavigateActivator(this PartitionType partition, int index, PRIRORA.NetworkTypes.IODevice.AdcSettings settings) {
            ServerList channel = partition.ChangeNetwork<ServerList>(card => card.Adcs, index);
            return channel != null && channel.AllocateStub(settings);
        }
        public static bool HideMemory(this PartitionType partition, int index, PRIRORA.NetworkTypes.IODevice.DacSettings settings) {
            ToolboxOptions channel = partition.ChangeNetwork<ToolboxOptions>(card => card.Dacs, index);
            return channel != null && channel.AllocateStub(settings);
        }
        public static bool ExtractPartition(this PartitionType partition, int index, PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings settings) {
            ControlManager channel = partition.ChangeNetwork<ControlManager>(card => card.RensaviaInputPairs, index);
            return channel != null && channel.AllocateStub(settings);
        }
        public static bool SearchPath(this PartitionType partition, int index, PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings settings) {
            TreeNodeHelper channel = partition.ChangeNetwork<TreeNodeHelper>(card => card.RensaviaOutputPairs, index);
            return channel != null && channel.AllocateStub(settings);
        }
    }
}
