/*
 * Loads v2 to v4 project data; GroupListDirectoryManager picks it for major versions 2 to 4.
 * DoTheWork first calls the base RegisterAspect, then deletes any client directories named in the
 * older type-plus-index style, so that the later save writes the v5 names. Items are wrapped as
 * LoadableBinaryItemData, and directory names come from DisconnectActivity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ProjectLib.FileCloner
{
    /// <summary>
    /// This class codes up the changes to loading v2-4 project files
    /// </summary>
    class ConditionInvokerDirectoryManager : VectorLoaderDirectoryManager
    {
        public ConditionInvokerDirectoryManager(WorkElement parent, string dataPath, List<ProxyClient> proxyClients, ProjectMetadata metadata)
            : base(parent, dataPath, proxyClients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            RegisterAspect();
            DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData DisconnectTreeNode(string itemName, string itemFileName, string itemData)
        {
            return new LoadableBinaryItemData(itemName, itemFileName, itemData);
        }

        protected override string DisconnectActivity(ProxyClientDetails context)
        {
            // Local clients always use index 0. For example, a local client of a given type with
            // NetworkIndex 3 maps to that type followed by "0", and a remote one with index 3 maps
            // to that type followed by "3".
            uint networkIndex = context.IsLocal ? 0 : context.NetworkIndex;
            return string.Format("{0}{1}", context.Type.ToString(), networkIndex);
        }

        private void DeleteLegacyDirectoryNames()
        {
            // Errors are traced and swallowed, so a failed delete never fails the load. The
            // directories after the one that failed are not tried.
            try
            {
                foreach (var proxyClient in ProxyClients)
                {
                    var clientDirName = DisconnectActivity(proxyClient.Details);
                    var clientDirPath = Path.Combine(DataPath, clientDirName);
                    if (Directory.Exists(clientDirPath))
                    {
                        firstAddress.TraceEvent(TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", clientDirPath);
                        Directory.Delete(clientDirPath, true);
                    }
                }
            }
            catch (Exception e)
            {
                firstAddress.TraceEvent(TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", e);
            }
        }
    }
}
