/*
 * Loads project data with major version 0 or 1. It replaces the metadata's saved client list with
 * one local Audio client and one local Gui client, runs the base ExitDisk step, and then deletes
 * the files in the "Audio0" and "Gui0" data directories. Each item is wrapped as
 * LegacyProjectItemData, paired with an LZ4 compression stream over a new memory stream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using LZ4;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    internal class ReferenceOptionsMemoryResolver : ImageConverterMemoryResolver
    {
        public ReferenceOptionsMemoryResolver(WorkElement work, string commandPath, List<ProxyClient> clients, ProjectMetadata metadata)
            : base(work, commandPath, clients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            LoadAllVersion1ClientData();
            ExitDisk();
            DeployPackage(ComponentType.Audio.ToString() + "0");
            DeployPackage(ComponentType.Gui.ToString() + "0");
        }
        
        private void LoadAllVersion1ClientData()
        {
            urlInstance.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, 
                "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);

            // Any clients recorded in the metadata are discarded, and these two fixed local
            // entries are put in their place.
            Metadata.SavedClients.Clear();
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.Audio, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalAudioServer1" });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.Gui, "localhost", "dummy", 1), "127.0.0.1", true) { TagName = "LocalFrontPanel1" });
        }

        private void DeployPackage(string tagName)
        {
            urlInstance.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, 
                    "ClearVersion1ClientFiles called for {0}", tagName);
            // Each path that QuoteDisk yields for the directory is deleted as a file; the
            // directory itself is not removed here.
            foreach (string file in QuoteDisk(Path.Combine(DataPath, tagName)))
            {
                File.Delete(file);
            }
        }

        protected override BinaryProjectItemData CheckContext(string dataPath, string name, string clientTagName)
        {
            MemoryStream memStream = new MemoryStream();
            LZ4Stream compressionStream = new LZ4Stream(memStream, CompressionMode.Compress, false, 1048576);

            return new LegacyProjectItemData(dataPath, name, clientTagName) { MemStream = memStream, CompressionStream = compressionStream };
        }

        protected override string SplitStream(ProxyClientDetails details)
        {
            // Only a local client with network index 1 maps to a real directory, which always ends
            // in 0; for example, a local Audio client becomes "Audio0". Every other client maps to
            // "dummy".
            if (details.IsLocal && details.NetworkIndex == 1)
            {
                return $"{details.Type.ToString()}{0}";
            }
            return "dummy";
        }
    }
}
