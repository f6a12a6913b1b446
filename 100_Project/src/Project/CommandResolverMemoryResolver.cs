/*
 * Base for loaders that read project data from a directory. A subclass sets DataDirectoryPath and
 * then calls DisableActivity, which reads the metadata in that directory and uses its major
 * version to choose one of three loaders, then runs it. The client list given to the constructor
 * is kept and passed on to that loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal abstract class CommandResolverMemoryResolver : IconSettingsMemoryResolver
    {
        private readonly List<ProxyClient> _metadataDir;
        private ConnectionInfoMemoryResolver _loadVersion;
        private string _cmd;

        protected CommandResolverMemoryResolver(int baseIndex, string serverPath, List<ProxyClient> clients)
            : base(baseIndex, serverPath, clients, PackageEventArgsMemoryResolver.urlInstance)
        {
            _metadataDir = clients;
            // An empty client list makes the constructor throw, after it sets the message shown to
            // the user.
            if (_metadataDir.Any() == false)
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        private static readonly SeverityTraceSource Source = new SeverityTraceSource("LoadClientsFromFileWorkElement", System.Diagnostics.SourceLevels.Information);

        protected string DataDirectoryPath
        {
            get
            {
                return _cmd;
            }
            set
            {
                _cmd = value;
            }
        }

        /// <summary>
        /// DataDirectoryPath must be set first, because both the metadata read and the chosen
        /// loader use it. Versions 0 and 1 go to ReferenceOptionsMemoryResolver, versions 2 to 4 go
        /// to AssemblyContextMemoryResolver, and anything higher goes to ServerSiteMemoryResolver.
        /// For example, version 3 fails the first test and passes the second.
        /// </summary>
        protected void DisableActivity()
        {
            ProjectMetadata detectedLoadVersion = FindLoadVersion();

            if (detectedLoadVersion.MajorVersion <= 1)
            {
                DataLoadWork = new ReferenceOptionsMemoryResolver(this, DataDirectoryPath, _metadataDir, detectedLoadVersion);
            }
            else if (detectedLoadVersion.MajorVersion <= 4)
            {
                DataLoadWork = new AssemblyContextMemoryResolver(this, DataDirectoryPath, _metadataDir, detectedLoadVersion);
            }
            else
            {
                DataLoadWork = new ServerSiteMemoryResolver(this, DataDirectoryPath, _metadataDir, detectedLoadVersion);
            }

            DataLoadWork.Run();
        }

        private ProjectMetadata FindLoadVersion()
        {
            // Each call creates a new metadata reader and uses only the first XmlMetadataWrapper
            // it outputs.
            _loadVersion = new ConnectionInfoMemoryResolver(this, DataDirectoryPath);
            _loadVersion.Run();

            XmlMetadataWrapper metadataWrapper = _loadVersion.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();
            // A missing wrapper and a wrapper with null metadata both end the load with an
            // exception and a user message.
            if (metadataWrapper == null || metadataWrapper.Metadata == null)
            {
                Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Null metadata generated!");
                UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }

            return metadataWrapper.Metadata;
        }
    }
}
