using System;
using System.Linq;
using System.Collections.Generic;

using PRIRORA.Severity;
using PRIRORA.TempestUtils;

using PRIRORA.ProjectLib;

using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Base for loading a show file onto a set of clients. A subclass fills DataDirectoryPath, then
    /// calls SaveClient to pick the reader and ShowForm to push its output.
    /// </summary>
    internal abstract class LoadClientsFromFileWorkElement : LoadClientsWorkElement
    {
        private readonly List<ProxyClient> clients;
        private ReadMetadataWorkElement metadataReader;
        private string dataDirectoryPath;

        /// <summary>
        /// Always passes Full as the load source, so the base picks the AssistantSite data
        /// selector for every client.
        /// </summary>
        protected LoadClientsFromFileWorkElement(int id, string description, List<ProxyClient> clients) : base(id, description, clients, RegistryConverterDriveConverter.Full)
		{
            this.clients = clients;

            // Must have clients to load onto
            if (this.clients.Count == 0)
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        protected string DataDirectoryPath
        {
            get { return dataDirectoryPath; }
            set { dataDirectoryPath = value; }
        }

        /// <summary>
        /// Reads the metadata first because its MajorVersion decides the on-disk layout, and so
        /// which reader runs. For example, 1 gives the per-file reader, 3 the type-and-index
        /// reader, and 6 the tag reader.
        /// </summary>
        protected void SaveClient()
        {
            var metadata = ReadMetadata();

            // Oldest version files are stored as discrete files for each client
            if (metadata.MajorVersion <= 1)
            {
                DataLoadWork = new Version1ClientsLoader(this, DataDirectoryPath, clients, metadata);
            }
            // Later version files use a directory for each client named by client type and network index
            else if (metadata.MajorVersion <= 4)
            {
                DataLoadWork = new Version4ClientsLoader(this, DataDirectoryPath, clients, metadata);
            }
            // Current version files use a directory for each client named by client tag
            else
            {
                DataLoadWork = new Version5ClientsLoader(this, DataDirectoryPath, clients, metadata);
            }

            // This runs before ShowForm, because ShowForm copies DataLoadWork.OutputData into the
            // version checks and the load requests.
            DataLoadWork.Run();
        }

        private readonly static SeverityTraceSource traceSource = new SeverityTraceSource("LoadClientsFromFileWorkElement", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Gets the metadata for this show file
        /// </summary>
        /// <returns></returns>
        private ProjectMetadata ReadMetadata()
        {
            metadataReader = new ReadMetadataWorkElement(this, DataDirectoryPath);
            metadataReader.Run();
            // Only the first XmlMetadataWrapper in the reader output is used, and any later ones
            // are ignored.
            var xml = metadataReader.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();

            // A missing wrapper and a wrapper with null Metadata both fail here. Loading can't
            // choose a reader without a version.
            if (xml?.Metadata == null)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Null metadata generated!");
                UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }

            return xml.Metadata;
        }
    }
}
