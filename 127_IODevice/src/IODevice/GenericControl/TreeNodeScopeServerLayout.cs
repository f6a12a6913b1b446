/*
 * Keeps the parameter collection built for each channel of one domain and registers or unregisters
 * it with the group's own command collection. A channel must be added before it can be removed.
 * The collection stored when adding is the same one handed back when removing.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl {
    /// <summary>
    /// Manages the parameters registered for a group of channels.
    /// </summary>
    internal sealed class TreeNodeScopeServerLayout {
        private readonly CommandCollectionServerLayout commandCollection;

        private readonly object syncRoot = new object();

        private readonly Dictionary<MenuContextServerLayout, ToolbarTypeServerLayout<Parameter>> parameters =
            new Dictionary<MenuContextServerLayout, ToolbarTypeServerLayout<Parameter>>();

        public TreeNodeScopeServerLayout(NetManager netManager, DatabaseStreamServerLayout database, DockingPaneServiceServerLayout dockingPane) {
            this.commandCollection = new CommandCollectionServerLayout(netManager, database, dockingPane);
        }

        public void DeployIcon(MenuContextServerLayout channel) {
            // Built outside the lock, so a rejected duplicate still builds a collection that is
            // then discarded.
            var parameter = EditorTreeServerLayout.QuoteReference(channel);
            lock (this.syncRoot) {
                if (parameters.ContainsKey(channel))
                    throw new System.ArgumentException("Channel has previously been added already.", "channel");
                parameters[channel] = parameter;
                commandCollection.DisconnectAspect(channel.QuoteDockingPane, parameter);
            }
        }

        /// <summary>
        /// Returns false without touching the command collection when the channel was never added
        /// or was already removed, so a second removal of the same channel returns false.
        /// </summary>
        public bool PrintStub(MenuContextServerLayout channel) {
            lock (this.syncRoot) {
                if (!parameters.TryGetValue(channel, out var parameter)) {
                    return false;
                }
                commandCollection.QuoteReference(parameter);
                parameters.Remove(channel);
            }
            return true;
        }
    }
}
