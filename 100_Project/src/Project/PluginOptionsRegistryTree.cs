using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using LZ4;
using System.IO.Compression;

namespace Project
{
    /// <summary>
    /// Loads the original version 1 data from disk
    /// </summary>
    class PluginOptionsRegistryTree : EmulatorSiteRegistryTree
    {
        /// <summary>
        ///  ctor
        /// </summary>
        /// <param name="urlList">this WEs parent</param>
        /// <param name="cancelInitialized">Data path for the show</param>
        /// <param name="proxies">List of proxies to read data for.</param>
        /// <param name="parentVersion">The metadata for this data</param>
        public PluginOptionsRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized, List<DeviceEventArgsRegistryTree> proxies, ProjectMetadata parentVersion)
            : base(urlList, cancelInitialized, proxies, parentVersion)
        {
        }

        /// <summary>
        /// Client tags are filled in before AttachNode because AttachNode throws when SavedClients
        /// is empty.
        /// </summary>
        protected override void UncheckReference()
        {
            // for version 1 original metadata, the client tags are not saved as part of the metadata so they are hardcoded for now
            AttachOutline();

            AttachNode();

            // Files in the version 1 folders are deleted only after all data has been read into
            // items.
            FreeConfig(ComponentType.AUDIO_DEVICE_PROXY.ToString() + "0");
            FreeConfig(ComponentType.FRONT_PANEL_DEVICE_PROXY.ToString() + "0");
        }

        private void AttachOutline()
        {
            SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);

            Metadata.SavedClients.Clear();
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.AUDIO_DEVICE_PROXY, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalAudioServer1" });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.FRONT_PANEL_DEVICE_PROXY, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalFrontPanel1" });
        }

        private void FreeConfig(string dir)
        {
            SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", dir);
            var path = Path.Combine(DataPath, dir);
            var filesToLoad = OpenBuilder(path);
            foreach (var file in filesToLoad)
            {
                // EnumerateFiles returns full paths, so each file is deleted as given.
                File.Delete(file);
            }
        }

        protected override BinaryProjectItemData SortNetwork(string tagName, string clientPathName, string parentVersion)
        {
            var memStream = new MemoryStream();
            // Data is LZ4-compressed into memory with a 1048576-byte (1 MB) block size.
            var compressedMemStream = new LZ4Stream(memStream, CompressionMode.Compress, false, 1048576);
            var itemData = new LegacyProjectItemData(tagName, clientPathName, parentVersion) { MemStream = memStream, CompressionStream = compressedMemStream, };
            return itemData;
        }

        protected override string FindAddin(ProxyClientDetails clientDetails)
        {
            // A local client with network index 1 maps to "<Type>0"; every other client maps to
            // "dummy".
            return clientDetails.IsLocal && clientDetails.NetworkIndex == 1
                ? string.Format("{0}{1}", clientDetails.Type, 0)
                : "dummy";
        }
    }
}
