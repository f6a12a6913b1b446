/*
 * Adds to the client loader the step that reads project metadata from a data directory and picks a
 * data reader by the metadata's major version. A subclass sets DataDirectoryPath and calls
 * PrintProject, which reads the metadata and runs the chosen reader. It then calls the inherited
 * FreeToolbar to check, clear and load the clients. The loader source passed to the base is fixed,
 * so every client gets the same loader type.
 */
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Project {
    /// <summary>
    /// WorkElement to load data from a file into a list of clients
    /// </summary>
    internal abstract class EmulatorListEditorSerializer : AddinEditorSerializer {
        #region Private Fields

        private BitmapEditorSerializer metadataReader;
        private readonly List<ProxyClient> clients;
        private string dataDirectoryPath;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LoadClientsFromFileWorkElement", SourceLevels.Information);

        #endregion Private Fields

        #region Protected Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent WorkElement</param>
        /// <param name="description">displayed description of this WorkElement</param>
        /// <param name="clientList">clients to load</param>
        protected EmulatorListEditorSerializer(int parent, String description, List<ProxyClient> clientList) :
                                    base(parent, description, clientList, TeltanexOptionsEditorSerializer.cancelAvailable) {
            clients = clientList;
            // This runs after the base constructor, which has already walked the empty list; an
            // empty list then stops construction here.
            if (clients.Count == 0) {
                UserErrorMessage = "Invalid showfile clients for load.";
                throw new InvalidOperationException("No clients for load!");
            }
        }

        #endregion Protected Constructors

        #region Protected Properties

        /// <summary>
        /// Get or set the data directory path
        /// </summary>
        protected string DataDirectoryPath {
            get {
                return dataDirectoryPath;
            }

            set {
                dataDirectoryPath = value;
            }
        }

        #endregion Protected Properties

        #region Protected Methods

        /// <summary>
        /// Setup data load after unzip is complete and extracting the data into the appropriate place.
        /// </summary>
        protected void PrintProject() {
            // DataDirectoryPath must already be set; both the metadata reader and the chosen data
            // reader use it.
            ProjectMetadata bitmapFactory = ReadMetadata();

            // Example: MajorVersion 0 or 1 selects LineSerializerEditorSerializer, 2 to 4 selects
            // BuilderSettingsEditorSerializer, and 5 or above selects StoreLayoutEditorSerializer.
            if (bitmapFactory.MajorVersion <= 1) {
                DataLoadWork = new LineSerializerEditorSerializer(this, DataDirectoryPath, clients, bitmapFactory);
            } else if (bitmapFactory.MajorVersion <= 4) {
                DataLoadWork = new BuilderSettingsEditorSerializer(this, DataDirectoryPath, clients, bitmapFactory);
            } else {
                DataLoadWork = new StoreLayoutEditorSerializer(this, DataDirectoryPath, clients, bitmapFactory);
            }

            // Run here so its OutputData is ready before FreeToolbar copies it into the check and
            // load elements.
            DataLoadWork.Run();
        }

        #endregion Protected Methods

        #region Private Methods

        private ProjectMetadata ReadMetadata() {
            metadataReader = new BitmapEditorSerializer(this, DataDirectoryPath);
            metadataReader.Run();

            // Only the first XmlMetadataWrapper in the reader's output is used; any others are
            // ignored.
            XmlMetadataWrapper generatorSet = metadataReader.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();

            if ((generatorSet == null) || (generatorSet.Metadata == null)) {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, "Null metadata generated!");
                UserErrorMessage = "No valid metadata found in archive.";
                throw new NullReferenceException("Null metadata");
            }

            return generatorSet.Metadata;
        }

        #endregion Private Methods

    } // end class
} // end namespace
