/*
 * Ties one device slot to the functions, registry entries and channel parameters that depend on
 * it. One function is created for each factory the MEF-shared helper supplies. Changing
 * DisconnectDialog unregisters the old device and its channels, registers the new ones, then hands
 * the device to every function. Channels are grouped by the Index of their
 * DeleteProcessAndTestStream, and each group goes to its own MethodProviderRegistryTree, which
 * uses that index as its sub-index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Class for managing the indirect mapping between <see cref="ContextLayoutRegistryTree"/>s and
    /// their <see cref="LineSiteRegistryTree"/>s.
    /// </summary>
    sealed class TemplateSiteRegistryTree
    {
        readonly object syncRoot = new object ();
        /// <summary>
        /// Providers keyed by channel group index; entries are only ever added, so a group that
        /// returns later reuses its provider.
        /// </summary>
        readonly Dictionary<int, MethodProviderRegistryTree> providers = new Dictionary<int, MethodProviderRegistryTree> ();
        readonly FileServiceRegistryTree[] functions;
        readonly SolutionHelperRegistryTree helper;
        readonly AssignerRegularity regularity;
        readonly int index;
        readonly ProcessRegistryTree registry;

        ContextLayoutRegistryTree device;

        public TemplateSiteRegistryTree (SolutionHelperRegistryTree helper, AssignerRegularity regularity, int index)
        {
            this.helper = helper;
            this.regularity = regularity;
            // Stored one higher than the slot index passed in, so slot 0 uses index 1 in the
            // function ids and the provider ids. It must be set before the next line creates the
            // functions.
            this.index = index + 1;

            this.functions = helper.JoinAspect.Select (CreateFunction).ToArray ();

            registry = new ProcessRegistryTree (helper.NetManager, helper.ParameterControlProfiler,
                                                         CreateProviderId ());
        }

        public ContextLayoutRegistryTree DisconnectDialog
        {
            get
            {
                lock (this.syncRoot)
                    return device;
            }
            set
            {
                lock (this.syncRoot)
                {
                    // Assigning the device that is already set returns early, skipping a pointless
                    // unregister and register cycle and a repeated push to the functions.
                    if (device == value)
                        return;

                    // The old device and its channels are unregistered while the field still holds
                    // it, so the removal works on the previous device's stub and channel list.
                    if (device != null)
                    {
                        RemoveDevice(device);
                        RemoveChannels(EditorListRegistryTree.InsertPane(device));
                    }

                    device = value;

                    if (device != null)
                    {
                        AddDevice(device);
                        AddChannels(EditorListRegistryTree.InsertPane(device));
                    }

                    // Also runs when the new value is null, so every function is handed null.
                    UpdateFunctions();
                }
            }
        }

        ProjectProviderRegistryTree CreateProviderId(int subIndex = 0)
        {
            return new ProjectProviderRegistryTree(regularity, index, subIndex);
        }

        void UpdateFunctions()
        {
            foreach (var ioDevice in functions)
                ioDevice.DeviceDriver = device;
        }

        void AddDevice(ContextLayoutRegistryTree addedDevice)
        {
            registry.InsertPane(addedDevice.TestComponentAndTestStream, addedDevice.TestStream());
        }

        void RemoveDevice(ContextLayoutRegistryTree removedDevice)
        {
            registry.LoadControl(removedDevice.TestStream());
        }

        void AddChannels(IEnumerable<PaneContextRegistryTree> channels)
        {
            // For example, channels whose group indexes are 0, 0 and 2 go to two providers with
            // sub-indexes 0 and 2, each created on first use and reused afterwards.
            foreach (var group in channels.GroupBy(p => p.DeleteProcessAndTestStream.Index))
            {
                MethodProviderRegistryTree provider;
                if (!this.providers.TryGetValue(group.Key, out provider))
                    this.providers[group.Key] = provider = new MethodProviderRegistryTree(helper.NetManager, helper.ParameterControlProfiler, CreateProviderId(group.Key));
                foreach (var channel in group)
                    provider.JoinAspect(channel);
            }
        }

        void RemoveChannels(IEnumerable<PaneContextRegistryTree> channels)
        {
            foreach (var group in channels.GroupBy(p => p.DeleteProcessAndTestStream.Index))
            {
                MethodProviderRegistryTree provider;
                // A group with no provider was never added, so its channels are skipped.
                if (this.providers.TryGetValue(group.Key, out provider))
                    foreach (var channel in group)
                        provider.UnregisterEditor(channel);
            }
        }

        FileServiceRegistryTree CreateFunction(ProcessQueueRegistryTree factory)
        {
            return factory.TestStream(regularity, index);
        }
    }

    /// <summary>
    /// With the shared creation policy, the container gives the same instance to every importer.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SolutionHelperRegistryTree
    {
        private readonly ProcessQueueRegistryTree[] factories;
        private NetManager netManager;
        private RegistryManagerRegistryTree profiler;
        [ImportingConstructor]
        public SolutionHelperRegistryTree([ImportMany] IEnumerable<ProcessQueueRegistryTree> factories)
        {
            this.factories = factories.ToArray();
        }

        /// <summary>
        /// Gets or sets the <see cref="NetManager"/> to use.
        /// </summary>
        [Import]
        public NetManager NetManager
        {
            get { return netManager; }
            private set { netManager = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="RegistryManagerRegistryTree"/> to use.
        /// </summary>
        [Import]
        public RegistryManagerRegistryTree ParameterControlProfiler
        {
            get { return profiler; }
            private set { profiler = value; }
        }

        public ProcessQueueRegistryTree[] JoinAspect
        {
            get { return factories; }
        }
    }

    static class MenuItemScopeRegistryTree
    {
        /// <summary>
        /// Each call projects every channel of the device to its ListResourceAndTestStream and
        /// wraps the sequence in a new parameter stub; AddDevice and RemoveDevice each call it
        /// separately.
        /// </summary>
        public static ReferenceTypeStubLoader<Parameter> TestStream(this ContextLayoutRegistryTree device)
        {
            var channels = device.EnableEditorAndTestStream;
            return new ReferenceTypeStubLoader<Parameter>(channels.Select(p => p.ListResourceAndTestStream));
        }
    }
}
