/*
 * Extension methods over a ConnectionStackRegistryTree that either flatten one kind of channel
 * collection from every hosted card into a single sequence, or write a settings object to a
 * channel picked by its position in that flattened sequence. Reading walks HostedIOCards card by
 * card, and SelectSettings also projects each channel to its FindPackage value. Writing goes from
 * ListMemory or SplitStub to one of four typed methods, and each of these finds the channel with
 * GetChannelAt and hands the settings to that channel's PublishResource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;

namespace PRIRORA.IOCard
{
    public static class DatabaseProviderRegistryTree
    {
        /// <summary>
        /// Like the five methods after it, this joins one collection from each card in
        /// HostedIOCards order, and it expects every card and every collection to be non-null,
        /// unlike SelectSettings below.
        /// </summary>
        public static IEnumerable<ServerServiceRegistryTree<AdcSettings>> RebuildImage(
            this ConnectionStackRegistryTree stack)
        { return stack.HostedIOCards.SelectMany(card => card.Adcs); }

        public static IEnumerable<ServerServiceRegistryTree<DacSettings>> ResolveDockingPane(
            this ConnectionStackRegistryTree stack)
        { return stack.HostedIOCards.SelectMany(card => card.Dacs); }

        public static IEnumerable<ServerServiceRegistryTree<RensaviaInputPairSettings>> CheckMenuItem(
            this ConnectionStackRegistryTree stack)
        { return stack.HostedIOCards.SelectMany(card => card.RensaviaInputPairs); }

        public static IEnumerable<ServerServiceRegistryTree<RensaviaOutputPairSettings>> HideMethod(
            this ConnectionStackRegistryTree stack)
        { return stack.HostedIOCards.SelectMany(card => card.RensaviaOutputPairs); }

        public static IEnumerable<IODevice.PaneContextRegistryTree> ExtractBuilder(
            this ConnectionStackRegistryTree stack)
        { return stack.HostedIOCards.SelectMany(card => card.UnregisterXmlFileAndTestStream); }

        public static IEnumerable<IODevice.PaneContextRegistryTree> DisposeDirectory(
            this ConnectionStackRegistryTree stack)
        { return stack.HostedIOCards.SelectMany(card => card.CopyEmulatorAndTestStream); }

        public static IEnumerable<IODevice.PaneContextRegistryTree> ProcessNetwork(
            this ConnectionStackRegistryTree stack)
        {
            // Both sequences go to ConnectWindow in the order ExtractBuilder then
            // DisposeDirectory, and its result is returned as is.
            return Utils.FileTypeStubLoader.ConnectWindow<IODevice.PaneContextRegistryTree>(
                new[] { stack.ExtractBuilder(), stack.DisposeDirectory() });
        }

        private static IEnumerable<T> SelectSettings<T>(this ConnectionStackRegistryTree stack,
            Func<AddinLoaderRegistryTree, IEnumerable<ServerServiceRegistryTree<T>>> selector)
        {
            // Reading stops at the first null card, so any cards after it are left out, and a
            // selector that returns null counts as an empty channel list through ChannelsOf.
            return stack.HostedIOCards.TakeWhile(card => card is not null).Select(ChannelsOf)
                .TakeWhile(channels => channels is not null)
                .SelectMany(channels => channels.Select(channel => channel.FindPackage));

            IEnumerable<ServerServiceRegistryTree<T>> ChannelsOf(AddinLoaderRegistryTree card)
            { return selector(card) ?? Enumerable.Empty<ServerServiceRegistryTree<T>>(); }
        }

        public static IEnumerable<AdcSettings> SelectMenu(
            this ConnectionStackRegistryTree stack) => SelectSettings<AdcSettings>(stack, card => card.Adcs);

        public static IEnumerable<DacSettings> DisposeTemplate(
            this ConnectionStackRegistryTree stack) => SelectSettings<DacSettings>(stack, card => card.Dacs);

        public static IEnumerable<RensaviaInputPairSettings> ProcessSolution(
            this ConnectionStackRegistryTree stack) => SelectSettings<RensaviaInputPairSettings>(stack, card => card.RensaviaInputPairs);

        public static IEnumerable<RensaviaOutputPairSettings> CopyBookmark(
            this ConnectionStackRegistryTree stack) => SelectSettings<RensaviaOutputPairSettings>(stack, card => card.RensaviaOutputPairs);

        /// <summary>
        /// The index counts channels across all cards rather than within one card: with four
        /// channels on each card, index 5 skips the four of card 0 and the first of card 1, so it
        /// yields the second channel of card 1. An index past the last channel yields null, and a
        /// negative index acts as 0 because Skip then removes no elements.
        /// </summary>
        private static T GetChannelAt<T>(this ConnectionStackRegistryTree stack,
            Func<AddinLoaderRegistryTree, IEnumerable<T>> selector, int index)
            where T : class
        {
            return Utils.ProcessEventArgsStubLoader.TestStream<AddinLoaderRegistryTree>(stack.HostedIOCards)
                .SelectMany(ChannelsOf)
                .Skip(index).Take(1).FirstOrDefault();

            IEnumerable<T> ChannelsOf(AddinLoaderRegistryTree card)
            { return selector(card) ?? Enumerable.Empty<T>(); }
        }

        public static bool ListMemory(this ConnectionStackRegistryTree stack, int index, object settings)
        {
            // applied records only that settings carried at least one kind of array, not that any
            // write succeeded, so an empty array still sets it to true. Null settings matches no
            // check and returns false.
            bool applied = false;

            if (settings is IHasAdcSettings adcs)
            {
                // Array position i is used as the flattened channel index, so element 0 goes to
                // the first ADC of the first card.
                for (int i = 0; i < adcs.Adcs.Length; i++) stack.DeleteToolbox(i, adcs.Adcs[i]);
                applied = true;
            }

            // The checks are independent, so an object that implements several interfaces has all
            // of its kinds written.
            if (settings is IHasDacSettings dacs)
            {
                for (int i = 0; i < dacs.Dacs.Length; i++) stack.AllocateCommand(i, dacs.Dacs[i]);
                applied = true;
            }

            if (settings is IHasRensaviaInputPairSettings ins)
            {
                for (int i = 0; i < ins.RensaviaInputs.Length; i++) stack.PublishDockingPane(i, ins.RensaviaInputs[i]);
                applied = true;
            }

            if (settings is IHasRensaviaOutputPairSettings outs)
            {
                for (int i = 0; i < outs.RensaviaOutputs.Length; i++) stack.AllocateNode(i, outs.RensaviaOutputs[i]);
                applied = true;
            }

            return applied;
        }

        public static bool SplitStub(this ConnectionStackRegistryTree stack, int index, object settings)
        {
            // The types are checked in a fixed order and the first match decides, while anything
            // else, including null, returns false without touching the stack.
            if (settings is AdcSettings)
                return stack.DeleteToolbox(index, settings as AdcSettings);

            if (settings is DacSettings)
                return stack.AllocateCommand(index, settings as DacSettings);

            if (settings is RensaviaInputPairSettings)
                return stack.PublishDockingPane(index, settings as RensaviaInputPairSettings);

            return settings is RensaviaOutputPairSettings && stack.AllocateNode(index, settings as RensaviaOutputPairSettings);
        }

        public static bool DeleteToolbox(this ConnectionStackRegistryTree stack, int index,
            AdcSettings settings)
        {
            // This returns false when no channel exists at index, and otherwise returns whatever
            // PublishResource reports. The other three writers follow the same pattern for their
            // own channel kind.
            var channel = stack.GetChannelAt<EmulatorTreeRegistryTree>(card => card.Adcs, index);
            return channel is not null && channel.PublishResource(settings);
        }

        public static bool AllocateCommand(this ConnectionStackRegistryTree stack, int index,
            DacSettings settings)
        {
            var channel = stack.GetChannelAt<DriveScopeRegistryTree>(card => card.Dacs, index);
            return channel is not null && channel.PublishResource(settings);
        }

        public static bool PublishDockingPane(this ConnectionStackRegistryTree stack, int index,
            RensaviaInputPairSettings settings)
        {
            var channel = stack.GetChannelAt<PageSerializerRegistryTree>(card => card.RensaviaInputPairs, index);
            return channel is not null && channel.PublishResource(settings);
        }

        public static bool AllocateNode(this ConnectionStackRegistryTree stack, int index,
            RensaviaOutputPairSettings settings)
        {
            var channel = stack.GetChannelAt<StreamStackRegistryTree>(card => card.RensaviaOutputPairs, index);
            return channel is not null && channel.PublishResource(settings);
        }
    }
}
