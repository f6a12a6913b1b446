namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;

    using LZ4;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Derived class to read ProjectData into CreateCollectionActivityQueue instances for client load for version 1 showfiles.
    /// It does this by reading the ProjectData for version 1 clients into version 1.17+ showfile 'system
    /// display' clients, LocalAudioServer1 and LocalFrontPanel1, and deleting the original version 1 files.
    /// </summary>
    internal class TeltanexContextActivityQueue : VectorTypeActivityQueue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TeltanexContextActivityQueue" /> class. 
        /// CreateCollectionActivityQueue constructor to initialise with client settings and DevicePropertyDefinition tag name.
        /// </summary>
        /// <param name="queryHeader">
        /// The work this is dependent on.
        /// </param>
        /// <param name="currentKeywords">
        /// The load path.
        /// </param>
        /// <param name="firstUserData">
        /// The client to load.
        /// </param>
        /// <param name="timerMap">
        /// The metadata.
        /// </param>
        public TeltanexContextActivityQueue(
            WorkElement queryHeader,
            string currentKeywords, 
            List<ProxyClient> firstUserData, 
            ProjectMetadata timerMap)
            : base(queryHeader, currentKeywords, firstUserData, timerMap)
        {
        }
        
        /// <summary>
        /// Gets the system display client data and reads it for those clients before
        /// deleting the version 1 files of those clients.
        /// </summary>
        protected override void DoTheWork()
        {
            // SavedClients must be replaced before ResolveRegistry, because that method reads the
            // saved tag names from it.
            this.UnregisterAssembly();
            this.ResolveRegistry();

            // The v1 files are deleted only after ResolveRegistry has read them, so the data is
            // already in OutputData.
            this.IncreasePartition(ComponentType.AudioServer.ToString() + "0");
            this.IncreasePartition(ComponentType.FrontPanel.ToString() + "0");
        }

        /// <summary>
        /// Mutate the Metadata instance to have the two version one client details that
        /// are used as two standalone version 2+ clients.
        /// </summary>
        private void UnregisterAssembly()
        {
            Tracer.TraceEvent(
                TraceEventType.Information, 
                0, 
                "LoadAllVersion1ClientData called for {0}", 
                this.Metadata.FullPathOnDisk);
            // Every saved client from the v1 file is dropped and replaced by two fixed local
            // clients.
            this.Metadata.SavedClients.Clear();
            this.Metadata.SavedClients.Add(
                new ProxyClientDetails(
                    new ClientDetails(ComponentType.AudioServer, "localhost", "dummy", 1u, -1),
                    "127.0.0.1",
                    true) { TagName = "LocalAudioServer1" });
            this.Metadata.SavedClients.Add(
                new ProxyClientDetails(
                    new ClientDetails(ComponentType.FrontPanel, "localhost", "dummy", 1u, -1),
                    "127.0.0.1",
                    true) { TagName = "LocalFrontPanel1" });            
        }

        /// <summary>
        /// Delete the files produced by a version 1 AS/FP as they are now obsolete in v2.
        /// </summary>
        /// <param name="queryHeader">
        /// The client directory name.
        /// </param>
        private void IncreasePartition(string queryHeader)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "ClearVersion1ClientFiles called for {0}", queryHeader);
            var deadbeatFile = this.ConnectDrive(Path.Combine(this.DataPath, queryHeader));
            foreach (var dippyDelletePanel in deadbeatFile)
            {
                // EnumerateFiles already returns full paths, so each file is deleted as given.
                File.Delete(dippyDelletePanel);
            }
        }

        /// <summary>
        /// Creates the legacy item data wrapper with an LZ4 compression stream for a version 1 client file.
        /// </summary>
        /// <param name="queryHeader">
        /// The client's tag name that the file is for.
        /// </param>
        /// <param name="currentKeywords">
        /// The client's identify so it ProjectData can be picked out.
        /// </param>
        /// <param name="firstUserData">
        /// The name of the file with client data in.
        /// </param>
        /// <returns>
        /// The BinaryProjectItemData instance that wraps the stream containing the binary ProjectData.
        /// </returns>
        protected override BinaryProjectItemData QuoteGroup(string queryHeader, string currentKeywords, string firstUserData)
        {
            var memoryStream = new MemoryStream();

            // The LZ4 stream is set to compress, with a block size of 1048576 bytes (1 MiB). The
            // wrapper takes both streams, and the false argument leaves the memory stream open
            // when the LZ4 stream closes.
            var stream = new LZ4Stream(memoryStream, CompressionMode.Compress, false, 1048576);

            //// Wrap the binary ProjectData of a version 1 client
            var itemData = new LegacyProjectItemData(queryHeader, currentKeywords, firstUserData)
                               {
                                   MemStream = memoryStream,
                                   CompressionStream = stream
                               };
            return itemData;
        }

        /// <summary>
        /// Derives the name of the client from its TagName only if it is master client id A/P or G/P, one
        /// that would not have had an index in its TagName. This allows the function client tag names to
        /// be used that exist in v1 BackupManagerModes/Clients but not BackupManagerModes/Showfiles. Clients with indices
        /// in this situation didn't exist at version 1.16 or earlier.
        /// </summary>
        /// <param name="queryHeader">
        /// The client to find ProjectData for.
        /// </param>
        /// <returns>
        /// The name.
        /// </returns>
        protected override string DisconnectStub(ProxyClientDetails queryHeader)
        {
            // Only the local client with NetworkIndex 1 maps to a v1 directory, named after its
            // type plus a 0; for example, the type AudioServer gives "AudioServer0". Every other
            // client gets "dummy".
            return (queryHeader.IsLocal && queryHeader.NetworkIndex == 1) ? string.Format("{0}{1}", queryHeader.Type.ToString(), 0) : "dummy";
        }
    }
}
