/*
 * Loads version 1 archives, which ActionScopeDatabaseEditor.CleanDirectory picks for major version
 * 1 or lower. DoTheWork replaces the metadata's saved clients with one fixed local
 * server-background entry and one fixed local front-panel entry. It then rebuilds through the base
 * class and deletes the files left in the ServerBackground0 and FrontPanel0 directories. The
 * overrides tell the base class how to name a client's directory and which item data object to
 * create for each item.
 */
using System.Diagnostics;
using System.IO;
using LZ4;
using PRIRORA.NetworkTypes;
using ProjectMetadata = PRIRORA.ProjectLib.ProjectMetadata;

namespace Project
{
    using System.Collections.Generic;

    using PRIRORA.ProjectLib;

    internal class DockingPaneListDatabaseEditor : StoreInfoDatabaseEditor
    {
        public DockingPaneListDatabaseEditor(WorkElement parent, string dataPath, List<ProxyClient> clients, ProjectMetadata metadata)
            : base(parent, dataPath, clients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            LoadAllVersion1ClientData();
            RebuildPane();
            // These names match what IncreaseAssembly returns for a local client with network
            // index 1: the component type followed by 0.
            ClearVersion1ClientFiles(ComponentType.ServerBackground.ToString() + "0");
            ClearVersion1ClientFiles(ComponentType.FrontPanel.ToString() + "0");
        }

        private void LoadAllVersion1ClientData()
        {
            StoreInfoDatabaseEditor.firstLog.TraceEvent(TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);

            // Clearing first drops any clients the archive listed, so only the two fixed local
            // entries are used.
            Metadata.SavedClients.Clear();
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.ServerBackground, "localhost", "dummy", 1, -1), "127.0.0.1", true) { TagName = "LocalAudioServer1" });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.FrontPanel, "localhost", "dummy", 1, -1), "127.0.0.1", true) { TagName = "LocalFrontPanel1" });
        }

        private void ClearVersion1ClientFiles(string clientTagName)
        {
            StoreInfoDatabaseEditor.firstLog.TraceEvent(TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", clientTagName);

            foreach (var file in ViewPartition(Path.Combine(DataPath, clientTagName)))
            {
                File.Delete(file);
            }
        }

        protected override BinaryProjectItemData ExitDomain(string clientTagName, string itemName, string itemFileName)
        {
            MemoryStream memory = new MemoryStream();
            // Item data is compressed in memory with LZ4 using a 1048576-byte (1 MiB) block size,
            // and the item object keeps both the memory stream and the compression stream.
            LZ4Stream compressionStream = new LZ4Stream(memory, System.IO.Compression.CompressionMode.Compress, false, 1048576);

            return new LegacyProjectItemData(clientTagName, itemName, itemFileName) { MemStream = memory,
                CompressionStream = compressionStream };
        }

        protected override string IncreaseAssembly(ProxyClientDetails details)
        {
            // Example: a local FrontPanel client with network index 1 gives "FrontPanel0". Any
            // remote client, or any other index, gives "dummy".
            return details.IsLocal && (details.NetworkIndex == 1)
                ? details.Type + @"0"
                : @"dummy";
        }
    }
}
