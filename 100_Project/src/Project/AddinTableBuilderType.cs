/*
 * Base for work elements that load project data from a directory into a set of clients. A subclass
 * sets DataDirectoryPath and then calls ReplaceGroup. ReplaceGroup runs a QueueTableBuilderType
 * over that directory to read the project metadata, builds the loader that matches the metadata's
 * major version, stores it as the inherited DataLoadWork and runs it. The load source passed to
 * the base is always SymbolProviderBuilderType.lastSyncObject.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    internal abstract class AddinTableBuilderType : StreamDesignerBuilderType
    {
        private QueueTableBuilderType metadataWork;
        private readonly List<ProxyClient> clients;
        private string dataDirectoryPath;

        protected AddinTableBuilderType(int workId, string name, List<ProxyClient> clientsForLoad) : base(workId, name, clientsForLoad, SymbolProviderBuilderType.lastSyncObject)
        {
            this.clients = clientsForLoad;
            // An empty client list is rejected at construction, and UserErrorMessage is set before
            // the exception is thrown.
            if (!this.clients.Any<ProxyClient>())
            {
                base.UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        protected string DataDirectoryPath
        {
            get
            {
                return this.dataDirectoryPath;
            }
            set
            {
                this.dataDirectoryPath = value;
            }
        }

        /// <summary>
        /// DataDirectoryPath must be set first. Major version 1 or below selects
        /// ProcessSettingsBuilderType, 2 to 4 selects TeltanexSiteBuilderType, 5 and above selects
        /// DatabaseListBuilderType.
        /// </summary>
        protected void ReplaceGroup()
        {
            ProjectMetadata projectMetadata = this.ReadMetadata();
            if (projectMetadata.MajorVersion <= 1)
            {
                base.DataLoadWork = new ProcessSettingsBuilderType(this, this.DataDirectoryPath, this.clients, projectMetadata);
            }
            else if (projectMetadata.MajorVersion <= 4)
            {
                base.DataLoadWork = new TeltanexSiteBuilderType(this, this.DataDirectoryPath, this.clients, projectMetadata);
            }
            else
            {
                base.DataLoadWork = new DatabaseListBuilderType(this, this.DataDirectoryPath, this.clients, projectMetadata);
            }
            // The loader runs here, so when ReplaceGroup returns, DataLoadWork has already run,
            // which CloseStream needs because it reads DataLoadWork's OutputData.
            base.DataLoadWork.Run();
        }

        private ProjectMetadata ReadMetadata()
        {
            this.metadataWork = new QueueTableBuilderType(this, this.DataDirectoryPath);
            this.metadataWork.Run();
            // Only the first XmlMetadataWrapper among the outputs is used, and any others are
            // ignored.
            XmlMetadataWrapper wrapper = this.metadataWork.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault<XmlMetadataWrapper>();
            // A missing wrapper and a wrapper with null Metadata fail in the same way, so no
            // loader is ever built without metadata.
            if ((wrapper == null) || (wrapper.Metadata == null))
            {
                StreamDesignerBuilderType.parentName.TraceEvent(TraceEventType.Error, 0, "Null metadata generated!");
                base.UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }
            return wrapper.Metadata;
        }
    }
}
