/*
 * Base for loading clients from a project data directory. A subclass first sets DataDirectoryPath,
 * then calls ClearToolbar. ClearToolbar runs BookmarkStackDirectoryManager to read and validate
 * the metadata, picks a loader by major version, and runs it as DataLoadWork. The constructor
 * refuses an empty client list, so a loader is never built without clients.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
 
namespace ProjectLib.FileCloner
{
    abstract class GroupListDirectoryManager : FormStreamDirectoryManager
    {
        static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("LoadClientsFromFileWorkElement", SourceLevels.Information);
        private BookmarkStackDirectoryManager metadataReader;
        private readonly List<ProxyClient> clients;
        
        private string dataDirectoryPath;

        protected GroupListDirectoryManager(int id, string description, List<ProxyClient> clients)
            : base(id, description, clients, TreeNodeInfoDirectoryManager.firstAddress)
        {
            this.clients = clients;
            // Checked after the base constructor has already run with the same list.
            if (this.clients.Count == 0)
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new System.InvalidOperationException("No clients for load!");
            }
        }

        /// <summary>
        /// The directory to load clients from.
        /// </summary>
        protected string DataDirectoryPath
        {
            get { return dataDirectoryPath; }
            set { dataDirectoryPath = value; }
        }

        /// <summary>
        /// Determine which set of versions to use and load the data
        /// </summary>
        protected void ClearToolbar()
        {
            ProjectMetadata metaData = ReadMetadata();

            // Old v1 data path
            if (metaData.MajorVersion <= 1)
            {
                DataLoadWork = new TemplateHelperDirectoryManager(this, DataDirectoryPath, clients, metaData);

            }
            // Old v2-4 data path
            else if (metaData.MajorVersion <= 4)
            {
                DataLoadWork = new ConditionInvokerDirectoryManager(this, DataDirectoryPath, clients, metaData);
            }
            // New v5+ common data path
            else
            {
                DataLoadWork = new XmlFileContextDirectoryManager(this, DataDirectoryPath, clients, metaData);
            }

            DataLoadWork.Run();
        }

        private ProjectMetadata ReadMetadata()
        {
            metadataReader = new BookmarkStackDirectoryManager(this, DataDirectoryPath);
            metadataReader.Run();
            // Only the first XmlMetadataWrapper in the reader's output is used.
            var metaWrap = metadataReader.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();
            // Covers a reader that produced no wrapper as well as a wrapper whose Metadata is
            // null.
            if (metaWrap == null || metaWrap.Metadata == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Null metadata generated!");
                UserErrorMessage = "No valid metadata found in archive.";
                throw new System.NullReferenceException("Null metadata");
            }
            return metaWrap.Metadata;
        }
    }
}
