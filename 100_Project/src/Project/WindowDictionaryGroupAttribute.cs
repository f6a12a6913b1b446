/*
 * Loads project data whose metadata major version is 0 or 1. It replaces the metadata's saved
 * clients with two fixed local clients and runs the base UnregisterProcess. It then deletes the
 * files in the two legacy client directories. Items are created as LegacyProjectItemData with an
 * LZ4 compressing stream over a memory stream, and directory names come from ToggleAction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using LZ4;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class WindowDictionaryGroupAttribute : ViewDictionaryGroupAttribute
    {
        public WindowDictionaryGroupAttribute(WorkElement parent, string dataPath, List<ProxyClient> proxyClients, ProjectMetadata metadata) : base(parent, dataPath, proxyClients, metadata)
        {
        }

        /// <summary>
        /// The saved clients are replaced before UnregisterProcess runs, and the files are deleted
        /// last, so they are still present while UnregisterProcess runs.
        /// </summary>
        protected override void DoTheWork()
        {
            LoadAllVersion1ClientData();
            UnregisterProcess();
            ClearVersion1ClientFiles(ComponentType.LocalAudioServer.ToString() + "0");
            ClearVersion1ClientFiles(ComponentType.LocalFrontPanel.ToString() + "0");
        }

        private void LoadAllVersion1ClientData()
        {
            generatorList.TraceEvent(TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);
            // Any saved clients in the metadata are dropped and replaced by exactly these two,
            // tagged LocalAudioServer1 and LocalFrontPanel1.
            Metadata.SavedClients.Clear();
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalAudioServer, "localhost", "dummy", 1u), "127.0.0.1", true) { TagName = "LocalAudioServer1" });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalFrontPanel, "localhost", "dummy", 1u), "127.0.0.1", true) { TagName = "LocalFrontPanel1" });
        }

        /// <summary>
        /// Deletes each file path FormatConnection returns for the client directory. A failing
        /// delete throws out of DoTheWork.
        /// </summary>
        private void ClearVersion1ClientFiles(string clientDirName)
        {
            generatorList.TraceEvent(TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", clientDirName);
            foreach (string fileName in FormatConnection(Path.Combine(DataPath, clientDirName)))
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Each item gets its own MemoryStream and an LZ4 stream that compresses into it with a
        /// block size of 1048576 bytes (1 MiB).
        /// </summary>
        protected override BinaryProjectItemData LoadDeployment(string clientTagName, string itemName, string itemFileName)
        {
            MemoryStream memStream = new MemoryStream();
            LZ4Stream compressionStream = new LZ4Stream(memStream, CompressionMode.Compress, false, 1048576);
            return new LegacyProjectItemData(clientTagName, itemName, itemFileName)
            {
                MemStream = memStream,
                CompressionStream = compressionStream
            };
        }

        /// <summary>
        /// Only a local client with network index 1 maps to a real directory, its Type followed by
        /// 0. For example, the LocalAudioServer client maps to "LocalAudioServer0", the same name
        /// ClearVersion1ClientFiles uses. Every other client maps to "dummy".
        /// </summary>
        protected override string ToggleAction(ProxyClientDetails details)
        {
            if (details.IsLocal && details.NetworkIndex == 1u)
            {
                return string.Format("{0}{1}", details.Type, 0);
            }
            return "dummy";
        }
    }
}
