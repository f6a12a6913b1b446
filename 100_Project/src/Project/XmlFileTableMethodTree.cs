/*
 * Loader chosen for major versions 0 and 1. It replaces the metadata's saved clients with two
 * fixed local entries before the shared load runs. It then deletes the files in the two local
 * directories, named by type plus "0". CheckTreeNode names a local client with NetworkIndex 1 as
 * its type plus "0" and every other client "dummy". Items are built as legacy data, each with its
 * own LZ4 compression stream over a memory stream.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using LZ4;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    class XmlFileTableMethodTree : PaneInfoMethodTree
    {
        public XmlFileTableMethodTree(WorkElement owner,
            string dataPath,
            List<ProxyClient> requestedClients,
            ProjectMetadata currentMetadata)
            : base(owner, dataPath, requestedClients, currentMetadata)
        {
        }

        protected override void DoTheWork()
        {
            // The client list is rebuilt before AllocateTeltanex runs, because that step works from
            // the saved clients.
            RegisterVector();
            AllocateTeltanex();

            // These names match what CheckTreeNode returns for the local case, for example
            // "LocalAudioServer0", so the files cleared are the ones the load just used.
            EditStub(ComponentType.LocalAudioServer.ToString() + "0");
            EditStub(ComponentType.LocalFrontPanel.ToString() + "0");
        }

        private void RegisterVector()
        {
            childWrapper.TraceEvent(TraceEventType.Information, 0,
                "LoadAllVersion1ClientData called for {0}", Metadata.FullPathOnDisk);

            // Whatever client list the metadata held is discarded.
            Metadata.SavedClients.Clear();
            // The fixed entries are tagged LocalAudioServer1 and LocalFrontPanel1, while the
            // directories on disk use type plus "0".
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalAudioServer, "localhost", "dummy", 1), "127.0.0.1", true)
            { TagName = "LocalAudioServer1" });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalFrontPanel, "localhost", "dummy", 1), "127.0.0.1", true)
            { TagName = "LocalFrontPanel1" });
        }

        private void EditStub(string dataName)
        {
            childWrapper.TraceEvent(TraceEventType.Information, 0,
                "ClearVersion1ClientFiles called for {0}", dataName);

            var dirPath = Path.Combine(DataPath, dataName);
            // Only files are deleted. The directories themselves are kept.
            var files = SaveMenu(dirPath);
            foreach (var file in files)
            {
                // SaveMenu returns full paths, so each file is deleted as given.
                File.Delete(file);
            }
        }

        protected override BinaryProjectItemData SaveIcon(string filename, string itemName, string itemFileName)
        {
            var memStream = new MemoryStream();
            // Each item gets a new memory stream with a compress-mode LZ4 stream over it. The flag
            // turns off high compression and 1048576 is the block size. The stream does not
            // compress in place of the source.
            var compressionStream = new LZ4Stream(memStream, CompressionMode.Compress, false, 1048576);
            return new LegacyProjectItemData(filename, itemName, itemFileName)
            {
                MemStream = memStream,
                CompressionStream = compressionStream
            };
        }

        protected override string CheckTreeNode(ProxyClientDetails client)
        {
            if (client.IsLocal && client.NetworkIndex == 1)
            {
                // The interpolation writes a literal 0, so for example a local LocalFrontPanel
                // client with NetworkIndex 1 becomes "LocalFrontPanel0".
                return $"{client.Type}{0}";
            }

            // Every client except a local one with NetworkIndex 1 gets this same name.
            return "dummy";
        }
    }
}
