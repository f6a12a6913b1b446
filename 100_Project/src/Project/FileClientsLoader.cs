namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ProjectLib;

    using PRIRORA.Severity;

    using PRIRORA.TempestUtils;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Base for loaders that read client data from a directory: reads the metadata, then picks the
    /// loader by major version.
    /// </summary>
    internal abstract class FileClientsLoader : EmulatorOptionsSymbolSite
    {
        private static readonly SeverityTraceSource LoadClientsFromFileWorkElement = new SeverityTraceSource("LoadClientsFromFileWorkElement", SourceLevels.Information);
        
        private MetadataReader metadataWork;

        private readonly List<ProxyClient> clients;

        private string dataDirectoryPath;

        // ReSharper disable once InconsistentNaming
        protected FileClientsLoader(int workId, string description, List<ProxyClient> clients)
            : base(
                workId, 
                description,
                clients, 
                IconServiceSymbolSite.parentLock)
        {
            
            this.clients = clients;

            // An empty client list is refused when the loader is built, before any work runs.
            if (this.clients.Count == 0)
            {
                this.UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        /// <summary>
        /// Must be set before LoadClients is called, since both the metadata and the client data
        /// are read from this path.
        /// </summary>
        protected string DataDirectoryPath { get => this.dataDirectoryPath; set => this.dataDirectoryPath = value; }

        protected void LoadClients()
        {
            ProjectMetadata ret = this.ReadMetadata();

            // process based on version
            if (ret.MajorVersion <= 1)
            {
                this.DataLoadWork = new Version1ClientsLoader(
                    this,
                    this.DataDirectoryPath,
                    this.clients, 
                    ret);
            }
            else if (ret.MajorVersion <= 4)
            {
                this.DataLoadWork = new Version4ClientsLoader(
                    this,
                    this.DataDirectoryPath,
                    this.clients, 
                    ret);
            }
            else
            {
                this.DataLoadWork = new Version5ClientsLoader(
                    this,
                    this.DataDirectoryPath,
                    this.clients,
                    ret);
            }

            this.DataLoadWork.Run();
        }

        private ProjectMetadata ReadMetadata()
        {
            // we need the metadata to know what to do with the client data
            this.metadataWork = new MetadataReader(this, this.DataDirectoryPath);
            this.metadataWork.Run();
            XmlMetadataWrapper datum =
                this.metadataWork.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();
            // Covers both a missing wrapper and a wrapper holding no metadata.
            if (datum?.Metadata == null)
            {
                FileClientsLoader.LoadClientsFromFileWorkElement.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Null metadata generated!");
                this.UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }

            return datum.Metadata;
        }
    }
}
