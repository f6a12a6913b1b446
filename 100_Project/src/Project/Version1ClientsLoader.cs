namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ProjectLib;

    using PRIRORA.Severity;
    using LZ4;

    /// <summary>
    /// Loads shows of major version 1 or lower, whose files carry no client list; the two local
    /// clients are synthesised instead.
    /// </summary>
    internal class Version1ClientsLoader : QueueQueueSymbolSite
    {
        public Version1ClientsLoader(
            WorkElement parent, 
            string dataPath, 
            List<ProxyClient> proxyClients, 
            ProjectMetadata metadata)
            : base(
                parent,
                dataPath,
                proxyClients,
                metadata)
        {
        }

        /// <summary>
        /// The synthesised clients must exist before the bookmark step, and the version 1 files are
        /// deleted only after it has run.
        /// </summary>
        protected override void DoTheWork()
        {
            LoadAllVersion1ClientData();
            
            InsertBookmark();

            ClearVersion1ClientFiles(ComponentType.LocalAudio.ToString() + "0");
            
            ClearVersion1ClientFiles(ComponentType.LocalProcessing.ToString() + "0");
        }

        private void LoadAllVersion1ClientData()
        {
            QueueQueueSymbolSite.parentLock.TraceEvent(
                TraceEventType.Information, 
                0,
                "LoadAllVersion1ClientData called for {0}",
                this.Metadata.FullPathOnDisk);
            // Any saved client list in the metadata is replaced, not merged, so exactly these two
            // local clients are loaded.
            this.Metadata.SavedClients.Clear();
            this.Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalAudio, "localhost", "dummy", 1u, -1),
                                                                  "127.0.0.1",
                                                                  true)
                                           {
                                               TagName = "LocalAudioServer1"
                                           });
            this.Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalProcessing, "localhost", "dummy", 1u, -1),
                                                                  "127.0.0.1",
                                                                  true)
                                           {
                                               TagName = "LocalFrontPanel1"
                                           });
        }

        /// <summary>
        /// Clear version 1 files for a local client.
        /// </summary>
        /// <param name="clientTag">The tag of the local client.</param>
        private void ClearVersion1ClientFiles(string clientTag)
        {
            QueueQueueSymbolSite.parentLock.TraceEvent(
                TraceEventType.Information,
                0,
                "ClearVersion1ClientFiles called for {0}",
                clientTag);

            foreach (string fs in AllocateNode(Path.Combine(this.DataPath, clientTag)))
            {
                // AllocateNode returns full paths, so each file is deleted as given.
                File.Delete(fs);
            }
        }

        protected override BinaryProjectItemData TogglePartition(string clientTagName, string itemName, string itemFileName)
        {
            MemoryStream ms = new MemoryStream();
            // The compressing stream wraps the memory stream with a 1 MiB block size (1 << 20 =
            // 1048576 bytes); both are handed to the item data, which then owns them.
            LZ4Stream lz4 = new LZ4Stream(ms, CompressionMode.Compress, false, 1 << 20);
            return new LegacyProjectItemData(clientTagName, 
                                             itemName, 
                                             itemFileName)
                       {
                           MemStream = ms,
                           CompressionStream = lz4
                       };

        }

        /// <summary>
        /// Only a local client at network index 1 maps to a folder name, which is its type followed
        /// by 0, for example "LocalAudio0"; all others map to "dummy".
        /// </summary>
        protected override string AllocateEditor(ProxyClientDetails details)
        {
            // special casing the local clients
            if (details.IsLocal &&
                details.NetworkIndex == 1u)
            {
                return $"{details.Type.ToString()}0";   
            }

            return "dummy";
        }
    }
}
