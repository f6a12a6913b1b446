using System;
using System.IO;
using System.Collections.Generic;

using LZ4;

using PRIRORA.Severity;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Read a version 1.x archive
    /// </summary>
    internal class Version1ClientsLoader : ReadClientsDataWorkElement
    {
        public Version1ClientsLoader(WorkElement parent, string path, List<ProxyClient> clients, ProjectMetadata showMetadata) : base(parent, path, clients, showMetadata)
		{
        }

		protected override void DoTheWork()
        {
            LoadAllVersion1ClientData();
            ReadDataForClients();
            // Version 1 files are deleted after reading, from the type-based directories. Reading
            // itself used the type-based names from GetClientDataDirName.
            ClearVersion1ClientFiles(ComponentType.AudioServer.ToString() + "0");
            ClearVersion1ClientFiles(ComponentType.FrontPanel.ToString() + "0");
        }

        private void LoadAllVersion1ClientData()
        {
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);
            // Version 1 metadata has no usable client list. Two fixed local clients replace it, so
            // that ReadDataForClients sees saved tags.
            Metadata.SavedClients.Clear();
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.AudioServer, "localhost", "dummy", 1, -1), "127.0.0.1", true) { TagName = "LocalAudioServer1" });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.FrontPanel, "localhost", "dummy", 1, -1), "127.0.0.1", true) { TagName = "LocalFrontPanel1" });
        }

        private void ClearVersion1ClientFiles(string dirName)
        {
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", dirName);
            var fileList = GetFileList(Path.Combine(DataPath, dirName));
            // EnumerateFiles already returns full paths, so each entry is deleted as it is.
            fileList.ForEach(file => { File.Delete(file); });
        }

        protected override BinaryProjectItemData CreateItemData(string clientTagName, string dirName, string itemName)
        {
            var memStream = new MemoryStream();

            // The MemoryStream is left open when the LZ4 stream closes (false), so the data object
            // can still read the buffer.
            var lz4Stream = new LZ4Stream(memStream, System.IO.Compression.CompressionMode.Compress, false, 1024 * 1024); // 1MB lz4 compression buffer

            var data = new LegacyProjectItemData(clientTagName, dirName, itemName) { MemStream = memStream, CompressionStream = lz4Stream };

            return data;
        }

        protected override String GetClientDataDirName(ProxyClientDetails details)
		{
			// Only the local client with network index 1 maps to a real directory. For example, a
			// local AudioServer client gives "AudioServer0". All other clients map to "dummy".
			if (details.IsLocal && details.NetworkIndex == 1)
			{
				return String.Format("{0}{1}", details.Type.ToString(), 0);
			}

            return "dummy";
        }
    }
}
