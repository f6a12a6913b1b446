namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ProjectLib;

    using PRIRORA.Severity;

    /// <summary>
    /// Loads shows of major versions 2 to 4, where client folders are named by type and index.
    /// </summary>
    internal class Version4ClientsLoader : QueueQueueSymbolSite
    {
        public Version4ClientsLoader(WorkElement parent, string dataPath, List<ProxyClient> proxyClients,
                                     ProjectMetadata metadata)
            : base(parent, dataPath, proxyClients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            InsertBookmark();

            // Runs after the bookmark step, so the data is loaded from the old folders before they
            // are removed.
            this.DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData TogglePartition(string clientTagName, string itemName,
                                                                 string itemFileName)
        {
            return new LoadableBinaryItemData(clientTagName, itemName, itemFileName);
        }

        /// <summary>
        /// Local clients always use index 0, so a local LocalAudio client maps to "LocalAudio0"
        /// whatever its network index.
        /// </summary>
        protected override string AllocateEditor(ProxyClientDetails details)
        {
            uint index = details.IsLocal ? 0u : details.NetworkIndex;
            return $"{details.Type.ToString()}{index}";
        }

        private void DeleteLegacyDirectoryNames()
        {
            // version 5.1 file format change, delete the legacy directories used for saving save data
            try
            {
                foreach (ProxyClient proxyClient in ProxyClients)
                {
                    string dirTag = AllocateEditor(proxyClient.Details);
                    string savedClientDirPath = Path.Combine(this.DataPath, dirTag);

                    if (Directory.Exists(savedClientDirPath))
                    {
                        QueueQueueSymbolSite.parentLock.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "Deleting {0} because proxy will save an new v5 dir name",
                            savedClientDirPath);
                        Directory.Delete(savedClientDirPath, true);
                    }
                }
            }
            catch (Exception e)
            {
                QueueQueueSymbolSite.parentLock.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "DeleteLegacyDirectoryNames threw {0}",
                    e);
            }
        }
    }
}
