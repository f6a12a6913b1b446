/*
 * Loads v1 project data. The saved client list is replaced with a fixed local audio server and
 * front panel before RegisterAspect runs. Afterwards the files in the v1 client directories for
 * these two types are deleted. Items are wrapped in LegacyProjectItemData with an LZ4 compression
 * stream, and directory names come from DisconnectActivity.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LZ4;

namespace ProjectLib.FileCloner
{
    /// <summary>
    /// This class codes up the various V1 methods of changing "which" client config to look at
    /// </summary>
    class TemplateHelperDirectoryManager : VectorLoaderDirectoryManager
    {
        public TemplateHelperDirectoryManager(WorkElement parent, string dataPath, List<ProxyClient> proxyClients, ProjectMetadata metadata)
            : base(parent, dataPath, proxyClients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            // The client list must be replaced first, because RegisterAspect runs after it and
            // works with Metadata.
            LoadAllVersion1ClientData();
            RegisterAspect();
            // The names are built like DisconnectActivity's for index 1, that is, the type name
            // followed by "0".
            ClearVersion1ClientFiles(NetworkTypes.ComponentType.AudioService.ToString() + "0");
            ClearVersion1ClientFiles(NetworkTypes.ComponentType.FrontPanelService.ToString() + "0");
        }

        private void LoadAllVersion1ClientData()
        {
            firstAddress.TraceEvent(TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);
            // Version 1 shows store no usable client list, so it is replaced with one local audio
            // server and one local front panel.
            Metadata.SavedClients.Clear();
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(NetworkTypes.ComponentType.AudioService, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalAudioServer1" });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(NetworkTypes.ComponentType.FrontPanelService, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalFrontPanel1" });
        }

        private void ClearVersion1ClientFiles(string clientDirName)
        {
            firstAddress.TraceEvent(TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", clientDirName);
            // Only the files returned for the directory are deleted; the directory itself is left
            // in place.
            foreach (var file in CloseServer(Path.Combine(DataPath, clientDirName)))
            {
                File.Delete(file);
            }
        }

        protected override BinaryProjectItemData DisconnectTreeNode(string itemName, string itemFileName, string itemData)
        {
            var stream = new MemoryStream();
            // The LZ4Stream compresses into the memory stream with a 1048576-byte (1 MiB) block
            // size and high compression off. Both streams are handed to the item rather than
            // disposed here.
            var lz4Stream = new LZ4Stream(stream, System.IO.Compression.CompressionMode.Compress, false, 1048576);

            return new LegacyProjectItemData(itemName, itemFileName, itemData)
            {
                MemStream = stream,
                CompressionStream = lz4Stream
            };
        }

        protected override string DisconnectActivity(ProxyClientDetails context)
        {
            // A local client with NetworkIndex 1 maps to its type name plus "0", for example
            // AudioService becomes "AudioService0". Every other client maps to "dummy".
            if (context.IsLocal && context.NetworkIndex == 1)
            {
                return string.Format("{0}{1}", context.Type.ToString(), 0);
            }
            return "dummy";
        }
    }
}
