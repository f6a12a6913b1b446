/*
 * Extension methods that look up channels in a configuration. DetachBookmark finds a collection by
 * name, and UnregisterEditor picks its input (ProcessNetwork) or output (QuoteDisk) channels by
 * slot. The JoinAspect overloads combine these two steps to return all channels of one slot, or
 * one channel by 1-based index. InsertPane applies SelectMany with GetChannels over every
 * collection, and LoadControl gathers the parameters of one channel's settings.
 */
namespace PRIRORA.IODevice
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor;
    using System.Linq;
    using PRIRORA.SolraLor.Parameters;
    
    public static class EditorListRegistryTree
    {
        public static TemplateSerializerRegistryTree DetachBookmark(this StubOptionsRegistryTree configuration, string name)
        {
            // Returns the first collection whose DisposeDirectory equals name, or null if none
            // matches; Equals is called on name, so name must not be null.
            return configuration.DeviceIOCollections.FirstOrDefault(x => name.Equals(x.DisposeDirectory));
        }
        
        internal static IEnumerable<PaneContextRegistryTree> JoinAspect(this StubOptionsRegistryTree configuration, string name, TemplateSerializerRegistryTree.IoSlotId ioSlotId)
        {
            var collection = DetachBookmark(configuration, name);
            // A missing collection yields an empty sequence rather than null, so callers can
            // enumerate the result directly.
            return collection == null ? Enumerable.Empty<PaneContextRegistryTree>() : collection.UnregisterEditor(ioSlotId);
        }
        
        internal static PaneContextRegistryTree[] UnregisterEditor(this TemplateSerializerRegistryTree collection, TemplateSerializerRegistryTree.IoSlotId ioSlotId)
        {
            // Only Input and Output are accepted; any other slot value throws
            // ArgumentOutOfRangeException. ToArray builds a new array from the chosen channel
            // sequence.
            switch (ioSlotId)
            {
                case TemplateSerializerRegistryTree.IoSlotId.Input:
                    return collection.ProcessNetwork.ToArray();
                case TemplateSerializerRegistryTree.IoSlotId.Output:
                    return collection.QuoteDisk.ToArray();
                default:
                    throw new System.ArgumentOutOfRangeException("ioSlotId");
            }
        }

        internal static PaneContextRegistryTree JoinAspect(this StubOptionsRegistryTree configuration, string name, TemplateSerializerRegistryTree.IoSlotId ioSlotId, int index)
        {
            var collection = DetachBookmark(configuration, name);
            if (collection != null)
            {
                var channels = UnregisterEditor(collection, ioSlotId);
                if (channels != null)
                {
                    // index is 1-based and out-of-range values return null instead of throwing.
                    // With 3 channels, index 3 returns channels[2], while index 0 or index 4
                    // returns null.
                    int position = index - 1;
                    if (position < 0 || channels.Length <= position)
                    {
                        return null;
                    }

                    return channels[position];
                }
            }

            return null;
        }

        public static IEnumerable<PaneContextRegistryTree> InsertPane(this StubOptionsRegistryTree configuration)
        {
            // SelectMany concatenates the sequences that GetChannels returns for each collection,
            // in collection order.
            return configuration.DeviceIOCollections.SelectMany(GetChannels);
        }

        /// <summary>
        /// Collects the parameters of the channel.
        /// </summary>
        /// <returns>A <see cref="Utils.ReferenceTypeStubLoader{Parameter}"/> holding the channel's <see cref="Parameter"/> references.</returns>
        public static Utils.ReferenceTypeStubLoader<Parameter> LoadControl(this PaneContextRegistryTree channel)
        {
            // Each setting of the channel is mapped to its parameter through GetParameter, and the
            // result passes through Utils.ProcessEventArgsStubLoader.TestStream and ToArray before
            // being wrapped.
            return new Utils.ReferenceTypeStubLoader<Parameter>(Utils.ProcessEventArgsStubLoader.TestStream(channel.EnableConfig.Select(GetParameter)).ToArray());
        }
        
        private static IEnumerable<PaneContextRegistryTree> GetChannels(TemplateSerializerRegistryTree collection)
        {
            // Input channels come before output channels in the array given to ConnectWindow.
            return Utils.FileTypeStubLoader.ConnectWindow(new IEnumerable<PaneContextRegistryTree>[] { collection.ProcessNetwork, collection.QuoteDisk });
        }
        
        private static Parameter GetParameter(LineSiteRegistryTree setting)
        {
            return setting.ListResourceAndTestStream;
        }
    }
}
