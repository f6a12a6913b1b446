/*
 * Base class for work that loads clients from a data directory. The constructor rejects an empty
 * client list. A subclass sets DataDirectoryPath and then calls JoinActivator, which reads the
 * metadata from that directory, picks a loader by major version, stores it in DataLoadWork and
 * runs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;

namespace Project
{
    internal abstract class MemoryEventArgsOutlineAttribute : ProcessContextOutlineAttribute
    {
        protected MemoryEventArgsOutlineAttribute( int id, string description, List<ProxyClient> clients )
            : base( id, description, clients, BitmapConverterOutlineAttribute.lastLog )
        {
            loadClients = clients;
            // An empty list sets the user message and throws, so no instance is created for it.
            if (loadClients.Count == 0)
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException( "No clients for load!" );
            }
        }

        private static readonly SeverityTraceSource log = new SeverityTraceSource( "LoadClientsFromFileWorkElement", System.Diagnostics.SourceLevels.Information );

        protected string DataDirectoryPath
        {
            get { return dataDirectoryPath; }
            set { dataDirectoryPath = value; }
        }

        protected void JoinActivator()
        {
            ProjectMetadata metadataPath = ReadMetadata();

            // For example, version 0 or 1 selects the version-1 loader, 2 to 4 the old-style
            // loader, and 5 or more the v5 loader. Versions above 5 have already been rejected by
            // the metadata reader.
            if (metadataPath.MajorVersion <= 1)
            {
                DataLoadWork = new AssemblyTableOutlineAttribute( this, DataDirectoryPath, loadClients, metadataPath );
            }
            else if (metadataPath.MajorVersion <= 4)
            {
                // Deserialize old style data
                DataLoadWork = new ConditionSerializerOutlineAttribute( this, DataDirectoryPath, loadClients, metadataPath );
            }
            else
            {
                // Deserialize v5.xx data
                DataLoadWork = new StreamSerializerOutlineAttribute( this, DataDirectoryPath, loadClients, metadataPath );
            }

            DataLoadWork.Run();
        }

        private ProjectMetadata ReadMetadata()
        {
            // A new metadata work element is created on each call, replacing any earlier one.
            metadataWork = new LineProviderOutlineAttribute( this, DataDirectoryPath );
            metadataWork.Run();

            // Only the first wrapper is used. A missing wrapper and a wrapper with null Metadata
            // both take the error path below.
            XmlMetadataWrapper metadataPath = metadataWork.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();
            if (metadataPath?.Metadata == null)
            {
                log.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Null metadata generated!" );
                UserErrorMessage = "No valid metadata found in archive.";
                throw new System.NullReferenceException( "Null metadata" );
            }

            return metadataPath.Metadata;
        }

        private LineProviderOutlineAttribute metadataWork;
        private readonly List<ProxyClient> loadClients;
        private string dataDirectoryPath;
    }
}
