using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using LZ4;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Diagnostics;


namespace Project
{
    /// <summary>
    /// Converts version 1 shows, which kept exactly one local audio server and one local front
    /// panel.
    /// </summary>
    internal class NetworkManagerConditionSet : PackageOptionsConditionSet
    {
        public NetworkManagerConditionSet(WorkElement parent, string description,
                                         List<ProxyClient> proxyClients,
                                         ProjectMetadata metadata)
                                         : base(parent, description, proxyClients, metadata)
        {
        }

        /// <summary>
        /// The client list is rebuilt before EditAssembly so items are read into those two fixed
        /// clients; old files are cleared only after that.
        /// </summary>
        protected override void DoTheWork()
        {
            LoadAllVersion1ClientData();
            EditAssembly();
            ClearVersion1ClientFiles(ComponentType.AudioServer.ToString() + "0");
            ClearVersion1ClientFiles(ComponentType.FrontPanel.ToString() + "0");
        }

        private void LoadAllVersion1ClientData()
        {
            wrapperAvailable.TraceEvent(TraceEventType.Information,0,"LoadAllVersion1ClientData called for {0}",
                                         Metadata.FullPathOnDisk);
            // Any saved clients in the metadata are discarded and replaced by the two fixed local
            // clients.
            Metadata.SavedClients.Clear();
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.AudioServer, "localhost", "dummy", 1, -1), "127.0.0.1", true)
                                          {
                                              TagName = "LocalAudioServer1"
                                          });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.FrontPanel, "localhost", "dummy", 1, -1), "127.0.0.1",  true)
                                          {
                                              TagName = "LocalFrontPanel1"
                                          });
        }

        private void ClearVersion1ClientFiles(string tagName)
        {
            wrapperAvailable.TraceEvent(TraceEventType.Information,0,"ClearVersion1ClientFiles called for {0}", tagName);
            var set = ChangeSolution(Path.Combine(DataPath, tagName));
            foreach (var fileName in set)
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Each item gets its own memory buffer with an LZ4 compressing stream using a 1 MiB
        /// (1048576 byte) block.
        /// </summary>
        protected override BinaryProjectItemData ExtractTemplate(string itemName, string itemFileName, string clientTagName)
        {
            var memStream = new MemoryStream();
            var compressionStream = new LZ4Stream(memStream, CompressionMode.Compress, false, 1048576);
            return new LegacyProjectItemData(itemName, itemFileName, clientTagName)
                       {
                           MemStream = memStream, 
                           CompressionStream = compressionStream
                       };
        }

        /// <summary>
        /// Only the local client with network index 1 maps to a real folder; every other client
        /// maps to "dummy".
        /// </summary>
        protected override string ExtractDockingPane(ProxyClientDetails details)
        {
            if (details.IsLocal && details.NetworkIndex == 1)
            {
                // The braces hold the constant 0, so an AudioServer client yields "AudioServer0".
                return $"{details.Type.ToString()}{0}";
            }
            return "dummy";
        }
    }
}
