/*
 * Loader chosen for major versions 2 to 4. It runs the shared AllocateTeltanex step and then
 * deletes each client's old directory under DataPath. An old directory name is the client type
 * followed by a network index, which is 0 for a local client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;

namespace Project
{
    class ToolboxTableMethodTree : PaneInfoMethodTree
    {
        public ToolboxTableMethodTree(WorkElement owner,
            string dataPath,
            List<ProxyClient> requestedClients,
            ProjectMetadata currentMetadata)
            : base(owner, dataPath, requestedClients, currentMetadata)
        {
        }

        protected override void DoTheWork()
        {
            AllocateTeltanex();
            // The old directories are deleted only after loading, since CheckTreeNode names them
            // for the load step.
            ChangeContext();
        }

        protected override BinaryProjectItemData SaveIcon
            (string itemName, string filename, string zipEntry)
        {
            return new LoadableBinaryItemData(itemName, filename, zipEntry);
        }

        protected override string CheckTreeNode
            (ProxyClientDetails client)
        {
            // For example, a local client becomes "LocalAudioServer0" whatever its NetworkIndex,
            // while a remote client with NetworkIndex 2 becomes its type followed by 2.
            var networkIndex = client.IsLocal ? 0 : client.NetworkIndex;
            return $"{client.Type}{networkIndex}";
        }

        private void ChangeContext()
        {
            // The try wraps the whole loop, so the first failed delete is logged and the remaining
            // clients' directories are left in place. The error does not propagate.
            try
            {
                foreach (var proxyClient in ProxyClients)
                {
                    var tagName = CheckTreeNode(proxyClient.Details);
                    var targetDataDir = Path.Combine(DataPath, tagName);

                    if (Directory.Exists(targetDataDir))
                    {
                        childWrapper.TraceEvent(TraceEventType.Information, 0,
                            "Deleting {0} because proxy will save an new v5 dir name", targetDataDir);
                        Directory.Delete(targetDataDir, true);
                    }
                }
            }
            catch (Exception ex)
            {
                childWrapper.TraceEvent(TraceEventType.Error, 0,
                    "DeleteLegacyDirectoryNames threw {0}", ex);
            }
        }

        private bool RegisterStream(string dataName)
        {
            return ProxyClients.Any(x => CheckTreeNode(x.Details).Equals(dataName));
        }
    }
}
