/*
 * Loads project data saved with major version 1 or lower. DoTheWork replaces the metadata's saved
 * clients with two fixed local clients, runs the base DeleteNode step, then deletes the files in
 * the two version-1 client directories. The overrides supply items backed by an LZ4-compressing
 * memory stream and map clients to their version-1 directory names.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using LZ4;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class AssemblyTableOutlineAttribute : PaneFactoryOutlineAttribute
    {
        public AssemblyTableOutlineAttribute( WorkElement parent, string dataPath, List<ProxyClient> clients, ProjectMetadata metadata )
            : base( parent, dataPath, clients, metadata )
        {
        }

        protected override void DoTheWork()
        {
            LoadVersion1ClientData();
            DeleteNode();
            // Directory names are the component type followed by 0, e.g. "LocalAudioServer0", the
            // same name CleanNode gives a local client at network index 1.
            ClearVersion1ClientFiles( ComponentType.LocalAudioServer.ToString() + "0" );
            ClearVersion1ClientFiles( ComponentType.LocalFrontPanel.ToString() + "0" );
        }

        private void LoadVersion1ClientData()
        {
            lastLog.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "LoadAllVersion1ClientData called for {0}", new object[] { Metadata.FullPathOnDisk } );
            // Clearing first discards any clients already in the metadata. Only the two fixed
            // local entries remain, tagged LocalAudioServer1 and LocalFrontPanel1.
            Metadata.SavedClients.Clear();
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalAudioServer, "localhost", "dummy", 1, -1), "127.0.0.1", true) { TagName = "LocalAudioServer1" });
            Metadata.SavedClients.Add(new ProxyClientDetails(new ClientDetails(ComponentType.LocalFrontPanel, "localhost", "dummy", 1, -1), "127.0.0.1", true) { TagName = "LocalFrontPanel1" });
        }

        private void ClearVersion1ClientFiles(string clientDirectory)
        {
            lastLog.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", new object[] { clientDirectory });
            // Every path CleanFile yields for the client directory under DataPath is deleted; a
            // failing delete throws and ends the work with the remaining files left in place.
            foreach (string fileToDelete in CleanFile(Path.Combine(DataPath, clientDirectory)))
            {
                File.Delete(fileToDelete);
            }
        }

        protected override BinaryProjectItemData ShowTreeNode( string clientTagName, string itemName, string itemFileName )
        {
            MemoryStream stream = new MemoryStream();
            // The compressor writes into the memory stream in 1048576-byte (1 MiB) blocks. Both
            // streams are handed to the item, so the item can write through the compressor and
            // read the result from the memory stream.
            LZ4Stream compressedStream = new LZ4Stream( stream, CompressionMode.Compress, false, 1048576 );
            return new LegacyProjectItemData( clientTagName, itemName, itemFileName ) { MemStream = stream, CompressionStream = compressedStream };
        }

        protected override string CleanNode( ProxyClientDetails details )
        {
            // Only a local client at network index 1 gets a real directory name. For example, a
            // local LocalFrontPanel at index 1 gives "LocalFrontPanel0"; every other client gets
            // "dummy".
            return details.IsLocal && details.NetworkIndex == 1 ? $"{details.Type}{0}" : "dummy";
        }
    }
}
