using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using LZ4;

using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace Project
{
    /// <summary>
    /// This architecture element handles legacy (v1) metadata.
    /// </summary>
    internal class LineSerializerEditorSerializer : DeploymentAttributeEditorSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LineSerializerEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The parent work element.
        /// </param>
        /// <param name="cancelAvailable">
        /// An info string, normally used to add to existing lists.
        /// </param>
        /// <param name="containerDisposed">
        /// The proxy clients to include.
        /// </param>
        /// <param name="sessionPosition">
        /// Metadata for the current project.
        /// </param>
        public LineSerializerEditorSerializer(
            WorkElement parentUri,
            string cancelAvailable,
            List<ProxyClient> containerDisposed,
            ProjectMetadata sessionPosition)
            : base(parentUri, cancelAvailable, containerDisposed, sessionPosition)
        {
        }

        /// <summary>
        /// Do the work.
        /// </summary>
        protected override void DoTheWork()
        {
            //// Update set.
            this.ReducePackage();

            //// Copy cue file lists.
            this.IncreaseImage();

            //// Remove audio server metadata.
            this.LoadIcon(PRIRORA.NetworkTypes.ComponentType.Mcsa.ToString() + "0");

            //// Remove FrontPanel metadata.
            this.LoadIcon(PRIRORA.NetworkTypes.ComponentType.StoreProcessor.ToString() + "0");
        }

        /// <summary>
        /// Replaces the saved clients with the local version 1 clients.
        /// </summary>
        private void ReducePackage()
        {
            // The steps in DoTheWork run in a fixed order: the saved clients are replaced before
            // the cue lists are copied, and the files of the two local clients are deleted after
            // that.
            DeploymentAttributeEditorSerializer.cancelAvailable.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "LoadAllVersion1ClientData called for {0}",
                this.Metadata.FullPathOnDisk);

            //// Clear the saved clients.
            this.Metadata.SavedClients.Clear();

            //// LocalAudioServer
            this.Metadata.SavedClients.Add(
                new ProxyClientDetails(
                                    new ClientDetails(PRIRORA.NetworkTypes.ComponentType.Mcsa, "localhost", "dummy", 1u, -1),
                                    "127.0.0.1",
                                    true) { TagName = "LocalAudioServer1" });

            //// LocalFrontPanel
            this.Metadata.SavedClients.Add(
                new ProxyClientDetails(
                                    new ClientDetails(
                                        PRIRORA.NetworkTypes.ComponentType.StoreProcessor,
                                        "localhost",
                                        "dummy",
                                        1u,
                                        -1),
                                    "127.0.0.1",
                                    true) { TagName = "LocalFrontPanel1" });
        }

        /// <summary>
        /// Deletes the legacy files of a client.
        /// </summary>
        /// <param name="parentUri">
        /// The client directory name.
        /// </param>
        private void LoadIcon(string parentUri)
        {
            DeploymentAttributeEditorSerializer.cancelAvailable.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "ClearVersion1ClientFiles called for {0}",
                parentUri);

            //// Delete all the files already in here.
            foreach (var fileName in ExtractVector(Path.Combine(this.DataPath, parentUri)))
            {
                // ExtractVector returns full paths, so each file is deleted as given.
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Creates the item data.
        /// </summary>
        /// <param name="parentUri">The parent URI.</param>
        /// <param name="cancelAvailable">The cancel available.</param>
        /// <param name="containerDisposed">The container disposed.</param>
        /// <returns>The proj item data.</returns>
        protected override BinaryProjectItemData PublishOptions(string parentUri, string cancelAvailable, string containerDisposed)
        {
            var memoryStream = new MemoryStream();
            // 1048576 bytes is a 1 MiB block size. The memory stream is kept on the item together
            // with the compressor, so it stays reachable after this method returns.
            var compressionStream = new LZ4Stream(memoryStream, CompressionMode.Compress, false, 1048576);
            return new LegacyProjectItemData(parentUri, cancelAvailable, containerDisposed) { MemStream = memoryStream, CompressionStream = compressionStream };
        }

        /// <summary>
        /// Gets the directory name for a client.
        /// </summary>
        /// <param name="parentUri">The parent URI.</param>
        /// <returns>The directory name.</returns>
        protected override string CleanAddin(ProxyClientDetails parentUri)
        {
            // Only a local client with network index 1 gets a real directory name, with 0 as its
            // suffix. For example, a local Mcsa client maps to "Mcsa0". Every other client maps to
            // "dummy".
            if (parentUri.IsLocal && parentUri.NetworkIndex == 1u)
            {
                return string.Format("{0}{1}", parentUri.Type, 0);
            }

            return "dummy";
        }
    }
}
