/*
 * Shared base for work that loads saved client data from a directory. Derived classes set
 * DataDirectoryPath and then call RebuildPath. RebuildPath first runs OutlineTypeMethodTree to
 * read and check the metadata. It then picks and runs a loader based on the metadata major
 * version, for the clients given at construction.
 */
using System;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace Project
{
    abstract class PackageContextMethodTree : DeviceServiceMethodTree
    {
        static readonly SeverityTraceSource logSource = new SeverityTraceSource("LoadClientsFromFileWorkElement", SourceLevels.Information);
        private OutlineTypeMethodTree metadataWork;
        /// <summary>
        /// Holds the client list passed to the constructor. It is handed to each loader that
        /// RebuildPath creates.
        /// </summary>
        private readonly List<ProxyClient> loadClients;
        private string dataDirectoryPath;
        protected string DataDirectoryPath
        {
            get
            {
                return dataDirectoryPath;
            }
            set
            {
                this.dataDirectoryPath = value;
            }
        }

        protected PackageContextMethodTree
            (int key, string dataString, List<ProxyClient> clients)
            : base(key, dataString, clients, FunctionTreeMethodTree.childWrapper)
        {
            loadClients = clients;
            // An empty client list is rejected at construction, so RebuildPath always has at least
            // one client to load.
            if (loadClients.Count == 0)
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        protected void RebuildPath()
        {
            var metadata = ExitDrive();

            // The metadata supplies us with the Project version number, so once
            // we have it we can set up the correct tree to fill it in with.
            if (metadata.MajorVersion <= 1)
            {
                DataLoadWork = new XmlFileTableMethodTree(this, DataDirectoryPath, loadClients, metadata);
            }
            else if (metadata.MajorVersion <= 4)
            {
                DataLoadWork = new ToolboxTableMethodTree(this, DataDirectoryPath, loadClients, metadata);
            }
            else
            {
                DataLoadWork = new PackageServiceMethodTree(this, DataDirectoryPath, loadClients, metadata);
            }

            DataLoadWork.Run();
        }

        private ProjectMetadata ExitDrive()
        {
            metadataWork = new OutlineTypeMethodTree(this, DataDirectoryPath);
            metadataWork.Run();

            // Only the first metadata wrapper in the output is used. A missing wrapper and a
            // wrapper with null metadata are treated as the same failure.
            var wrapper = metadataWork.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();
            if (wrapper == null || wrapper.Metadata == null)
            {
                logSource.TraceEvent(TraceEventType.Error, 0,
                    "Null metadata generated!");
                UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }

            return wrapper.Metadata;
        }
    }
}
