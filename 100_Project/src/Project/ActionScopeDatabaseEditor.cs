using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using ProjectMetadata = PRIRORA.ProjectLib.ProjectMetadata;

namespace Project
{
    using System.Linq;
    using System.Collections.Generic;

    using PRIRORA.ProjectLib;

    /// <summary>
    /// Base class for loading clients from a data directory. It reads the metadata there and picks
    /// a loader by major version.
    /// </summary>
    internal abstract class ActionScopeDatabaseEditor : AspectContextDatabaseEditor
    {
        #region PALogData

        static readonly SeverityTraceSource log = new SeverityTraceSource("LoadClientsFromFileWorkElement", SourceLevels.Information);

        #endregion

        #region PAPrivateInterfaces

        private ToolbarScopeDatabaseEditor metadataReader;
        private readonly List<ProxyClient> clientsForLoad;

        private string dataDirectoryPath;
        
        #endregion PAPrivateInterfaces

        #region PAProtectedInterfaces

        protected string DataDirectoryPath { get { return dataDirectoryPath; } set { dataDirectoryPath = value; } }
        protected ActionScopeDatabaseEditor(int position, string description, List<ProxyClient> clients)
            : base(position, description, clients, XmlFileEditorDatabaseEditor.firstLog)
        {
            clientsForLoad = clients;
            // An empty client list is rejected at construction, so a load can never start without
            // clients.
            if (clientsForLoad.Count == 0)
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new System.InvalidOperationException("No clients for load!");
            }
        }

        protected void CleanDirectory()
        {
            // Bug 60638: Read client metadata from directory, turn into a real ProjectMetadata instance
            ProjectMetadata metadata = ReadMetadata();

            /* Chose the right type of load element. Note that not all archives include a ProjectMetadata.xml. That was
             * an error in the packaging which was fixed in release 3.0.0, so we can depend upon one being present for 
             * archives from v3.0 onwards.
             */
            if (metadata.MajorVersion <= 1)
            {
                // This is a v1 Project Archive. PRIRORA v3 only supports local system or loaded from v1 archives. If we have 
                // Stream clients, there will be no version 1 client files, so use a local client.
                DataLoadWork = new DockingPaneListDatabaseEditor(this, DataDirectoryPath, clientsForLoad, metadata);
            }
            else if (metadata.MajorVersion <= 4)
            {
                DataLoadWork = new DomainFactoryDatabaseEditor(this, DataDirectoryPath, clientsForLoad, metadata);
            }
            else
            {
                DataLoadWork = new StreamHelperDatabaseEditor(this, DataDirectoryPath, clientsForLoad, metadata);
            }

            DataLoadWork.Run();
        }

        private ProjectMetadata ReadMetadata()
        {
            /* Read metadata from directory */
            metadataReader = new ToolbarScopeDatabaseEditor(this, DataDirectoryPath);
            metadataReader.Run();

            /* No workable metadata */
            XmlMetadataWrapper wrapper = metadataReader.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();

            // A missing wrapper or metadata is treated as an error, so the version switch above
            // never sees null.
            if (wrapper == null || wrapper.Metadata == null)
            {
                log.TraceEvent(TraceEventType.Error, 0, "Null metadata generated!");

                UserErrorMessage = "No valid metadata found in archive.";
                throw new System.NullReferenceException("Null metadata");
            }

            return wrapper.Metadata;
        }

        #endregion PAProtectedInterfaces
    }
}
