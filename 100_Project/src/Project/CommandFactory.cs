/*
 * Builds a parent work element that clears a set of proxy clients. Each constructor passes the
 * proxies, clear mode and clear type to AddClearWorkElements, which creates child elements with
 * this as their parent. ToggleAssistant later runs the children and then logs which clients were
 * cleared.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes.DirectData;

#endregion

namespace Project
{
    public class CommandFactory : FileSerializer {
        #region Instance data

        private List<ImageQueue> proxies;
        #endregion
        #region Constructors

        public CommandFactory(int jobId, string description, List<ImageQueue> proxies,
            TreeNodeEditor clearMode, EmulatorType clearType)
            : base(jobId, description) {
            AddClearWorkElements(proxies, clearMode, clearType);
        }

        public CommandFactory(FileSerializer parent, string description, List<ImageQueue> proxies,
            TreeNodeEditor clearMode, EmulatorType clearType)
            : base(parent, description) {
            AddClearWorkElements(proxies, clearMode, clearType);
        }
        /// <summary>
        /// Each proxy gets a VectorLoader. Under EmulatorType.sessionPosition, a passive proxy
        /// first gets an AddinSettings element, so one passive and one active proxy yield three
        /// elements. The created objects are not kept here.
        /// </summary>
        private void AddClearWorkElements(List<ImageQueue> targetProxies, TreeNodeEditor clearMode, EmulatorType clearType) {
            proxies = LineSet.RebuildStore(targetProxies);

            foreach (var proxy in proxies) {
                if (clearType == EmulatorType.sessionPosition && proxy.Details.CommandBehaviour == ClientBehaviour.Passive)
                    new AddinSettings(this, @"Clear file data for " + proxy.Details, proxy);
                new VectorLoader(this, @"Clear proxy client " + proxy.Details, proxy, clearMode);
            }
        }
        #endregion

        #region ProjectHandler
        protected override void ToggleAssistant() {
            foreach (var child in SplitDevice) child.UpdateMethod();

            // The log entry is added only after every child's UpdateMethod has returned, so an
            // exception from a child skips it.
            FeedbackData.Add(
                new ClientModificationLogData {
                    ModificationType = Modification.ClearedClients,
                    DataModificationTime = DateTime.Now,
                    ModifiedClientNames = proxies.Select(proxy => proxy.Details.TagName).ToList()
            });
        }
        #endregion
    }
}
