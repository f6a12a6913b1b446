/*
 * Handles project data whose metadata major version is 2 to 4, the range for which OpenContext in
 * ContextEditorGroupAttribute picks this loader. DoTheWork runs the base class's UnregisterProcess
 * first. It then deletes the per-client directories under the data path that are named by
 * ToggleAction's type-plus-index scheme. Items are created as LoadableBinaryItemData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class AddinTokenGroupAttribute : ViewDictionaryGroupAttribute
    {
        public AddinTokenGroupAttribute(WorkElement parent, string dataPath, List<ProxyClient> proxyClients, ProjectMetadata metadata) : base(parent, dataPath, proxyClients, metadata)
        {
        }

        /// <summary>
        /// The legacy directories are deleted only after UnregisterProcess returns, so they are
        /// still on disk while it runs.
        /// </summary>
        protected override void DoTheWork()
        {
            UnregisterProcess();
            DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData LoadDeployment(string clientTagName, string itemName, string itemFileName)
        {
            return new LoadableBinaryItemData(clientTagName, itemName, itemFileName);
        }

        /// <summary>
        /// Local clients always get index 0, and remote clients get their NetworkIndex. For
        /// example, a remote client with index 3 gives its Type followed by "3", and any local
        /// client gives its Type followed by "0".
        /// </summary>
        protected override string ToggleAction(ProxyClientDetails details)
        {
            uint index = details.IsLocal ? 0u : details.NetworkIndex;
            return string.Format("{0}{1}", details.Type, index);
        }

        private void DeleteLegacyDirectoryNames()
        {
            // A failure is traced and swallowed, so it does not fail the load. Clients after the
            // one that failed are not processed.
            try
            {
                foreach (ProxyClient client in ProxyClients)
                {
                    string dirName = ToggleAction(client.Details);
                    string dirPath = Path.Combine(DataPath, dirName);
                    if (Directory.Exists(dirPath))
                    {
                        generatorList.TraceEvent(TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", dirPath);
                        // The recursive delete removes the directory together with everything
                        // inside it.
                        Directory.Delete(dirPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                generatorList.TraceEvent(TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", ex);
            }
        }
    }
}
