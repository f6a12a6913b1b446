/*
 * Ties one IODevice slot to whichever low-level device is currently assigned to it. The
 * constructor builds one function per MEF-imported factory and a device-level command collection.
 * Assigning GenerateDockingPane moves the device's parameters and channels between command
 * collections and pushes the device to every function. Channels are grouped by domain index, and
 * each group owns a TreeNodeScopeServerLayout that is created on first use and then kept. All
 * device changes happen under syncRoot.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl;

namespace PRIRORA.IODevice.GenericControl {
    /// <summary>
    /// Manages relationship between IODevice and a group of low-level devices
    /// </summary>
    internal sealed class AspectManagerServerLayout {
        private readonly object syncRoot = new object();
        /// <summary>
        /// Keyed by domain index, which is also the docking-pane sub-index of that group. Entries
        /// are never removed, so a group emptied by one device is reused by the next.
        /// </summary>
        private readonly Dictionary<int, TreeNodeScopeServerLayout> channelGroups = new Dictionary<int, TreeNodeScopeServerLayout>();
        private readonly SymbolStreamServerLayout[] functions;
        private readonly OptionsConverterServerLayout options;
        private readonly AssignerRegularity regularity;
        private readonly int index;
        private readonly CommandCollectionServerLayout commands;
        private DeviceOptionsServerLayout device;

        public AspectManagerServerLayout(OptionsConverterServerLayout options, AssignerRegularity regularity, int index) {
            this.options = options;
            this.regularity = regularity;
            // Stored one higher than the argument, so slot 0 becomes index 1. The functions and
            // every docking pane use this shifted value.
            this.index = index + 1;
            this.functions = options.DeployIcon.Select(CreateFunction).ToArray();
            commands = new CommandCollectionServerLayout(options.NetManager,
                options.ParameterControlProfiler, CreateDockingPane());
        }

        public DeviceOptionsServerLayout GenerateDockingPane {
            get {
                lock (syncRoot) {
                    return device;
                }
            }
            set {
                lock (syncRoot) {
                    // Without this early return, assigning the same device again would register
                    // its parameters twice and re-add its channels. A channel group throws
                    // ArgumentException when it gets a channel it already holds.
                    if (device == value) {
                        return;
                    }
                    if (device != null) {
                        UnregisterDevice(device);
                        RemoveChannels(EditorTreeServerLayout.DisconnectAspect(device));
                    }
                    device = value;
                    if (device != null) {
                        RegisterDevice(device);
                        AddChannels(EditorTreeServerLayout.DisconnectAspect(device));
                    }
                    // Runs on every real change, including a change to null, so functions see null
                    // once the device is removed.
                    UpdateFunctions();
                }
            }
        }

        /// <summary>
        /// Sub-index 0 is used for the device-level pane. Channel groups pass their domain index
        /// instead, so a channel in domain 3 gets a pane built from (regularity, index, 3).
        /// </summary>
        private DockingPaneServiceServerLayout CreateDockingPane(int subIndex = 0) {
            return new DockingPaneServiceServerLayout(regularity, index, subIndex);
        }

        private void UpdateFunctions() {
            foreach (var function in functions) {
                function.UnregisterDialog = device;
            }
        }

        private void RegisterDevice(DeviceOptionsServerLayout newDevice) {
            commands.DisconnectAspect((Domain)newDevice.UpdatePane, newDevice.LoadPage());
        }

        private void UnregisterDevice(DeviceOptionsServerLayout oldDevice) {
            commands.QuoteReference(oldDevice.LoadPage());
        }

        private void AddChannels(IEnumerable<MenuContextServerLayout> channels) {
            foreach (var controllers in channels.GroupBy(GetAddedDomainIndex)) {
                // The first channel seen in a domain creates that group's controller. Later
                // channels in the same domain, from this device or later ones, join it.
                if (!channelGroups.TryGetValue(controllers.Key, out TreeNodeScopeServerLayout controller)) {
                    channelGroups[controllers.Key] = controller = new TreeNodeScopeServerLayout(options.NetManager,
                        options.ParameterControlProfiler, CreateDockingPane(controllers.Key));
                }
                foreach (var transport in controllers) {
                    controller.DeployIcon(transport);
                }
            }
        }

        private void RemoveChannels(IEnumerable<MenuContextServerLayout> channels) {
            foreach (var controllers in channels.GroupBy(GetRemovedDomainIndex)) {
                if (channelGroups.TryGetValue(controllers.Key, out TreeNodeScopeServerLayout controller)) {
                    foreach (var transport in controllers) {
                        controller.PrintStub(transport);
                    }
                }
            }
        }

        private SymbolStreamServerLayout CreateFunction(GroupTableServerLayout factory) {
            return factory.EnablePane(regularity, index);
        }

        /// <summary>
        /// Both key selectors read the Index of the channel's Quote cast to Domain. The ushort
        /// widens to the int dictionary key.
        /// </summary>
        private static ushort GetAddedDomainIndex(MenuContextServerLayout channel) {
            return ((Domain)channel.Quote).Index;
        }

        private static ushort GetRemovedDomainIndex(MenuContextServerLayout channel) {
            return ((Domain)channel.Quote).Index;
        }
    }
}
