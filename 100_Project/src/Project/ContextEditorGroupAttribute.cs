/*
 * Base for loading project data from a directory into a set of proxy clients. A subclass sets
 * DataDirectoryPath and then calls OpenContext. OpenContext reads and validates the metadata there
 * through StreamServiceGroupAttribute, then picks a loader by major version and runs it as
 * DataLoadWork. Failures set UserErrorMessage before throwing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    internal abstract class ContextEditorGroupAttribute : MemoryInfoGroupAttribute
    {
        private StreamServiceGroupAttribute readMetadataWork;

        private readonly List<ProxyClient> loadClients;

        private string dataDirectoryPath;

        /// <summary>
        /// An empty client list sets the user message and throws InvalidOperationException, so
        /// every instance has at least one load client.
        /// </summary>
        protected ContextEditorGroupAttribute(int id, string description, List<ProxyClient> proxyClients) : base(id, description, proxyClients, ServerDesignerGroupAttribute.generatorList)
        {
            loadClients = proxyClients;
            if (!loadClients.Any())
            {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new System.InvalidOperationException("No clients for load!");
            }
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LoadClientsFromFileWorkElement", SourceLevels.Information);

        protected string DataDirectoryPath
        {
            get
            {
                return dataDirectoryPath;
            }
            set
            {
                dataDirectoryPath = value;
            }
        }

        /// <summary>
        /// DataDirectoryPath must already be set. Major version 0 or 1 uses
        /// WindowDictionaryGroupAttribute, 2 to 4 uses AddinTokenGroupAttribute, and anything
        /// higher uses XmlFileTokenGroupAttribute. For example, version 3 loads through
        /// AddinTokenGroupAttribute. Versions above 5 are rejected earlier, by the metadata read.
        /// </summary>
        protected void OpenContext()
        {
            ProjectMetadata metadata = ReadMetadata();
            if (metadata.MajorVersion <= 1)
            {
                DataLoadWork = new WindowDictionaryGroupAttribute(this, DataDirectoryPath, loadClients, metadata);
            }
            else if (metadata.MajorVersion <= 4)
            {
                DataLoadWork = new AddinTokenGroupAttribute(this, DataDirectoryPath, loadClients, metadata);
            }
            else
            {
                DataLoadWork = new XmlFileTokenGroupAttribute(this, DataDirectoryPath, loadClients, metadata);
            }
            DataLoadWork.Run();
        }

        /// <summary>
        /// Only the first XmlMetadataWrapper in the read step's output is used. A missing wrapper,
        /// or one whose Metadata is null, is logged and thrown as NullReferenceException with a
        /// user message.
        /// </summary>
        private ProjectMetadata ReadMetadata()
        {
            readMetadataWork = new StreamServiceGroupAttribute(this, DataDirectoryPath);
            readMetadataWork.Run();
            XmlMetadataWrapper wrapper = readMetadataWork.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();
            if (wrapper == null || wrapper.Metadata == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Null metadata generated!");
                UserErrorMessage = "No valid metadata found in archive.";
                throw new System.NullReferenceException("Null metadata");
            }
            return wrapper.Metadata;
        }
    }
}
