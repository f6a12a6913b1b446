namespace Prirora.TreesPath.TreesPath.Project.Server.PopulateClients.Core.Core
{
    using System.IO;

    using Prirora.TreesPath.TreesPath.Project.BinaryWork.Core.WorkElements;
    using Prirora.TreesPath.TreesPath.Project.ProjectLib;
    using Prirora.TreesPath.TreesPath.Project.Server.Network.Types;
    using Prirora.TreesPath.TreesPath.Project.Utils.UtilsLib;

    /// <summary>
    /// A work service that populates list of clients with settings for those clients.
    /// </summary>
    public class ServerHelperRegistryTree : ToolboxManagerRegistryTree, TeltanexCollectionRegistryTree
    {
        #region Fields

        /// <summary>
        /// Backing field for the Metadata property.
        /// </summary>
        private ProjectInfo colorList;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the metadata file client and metadata.
        /// </summary>
        public ProjectInfo Metadata
        {
            get { return this.colorList; }

            set { this.colorList = value; }
        }

        #endregion

        #region Implemented Interfaces

        #region TeltanexCollectionRegistryTree

        /// <summary>
        /// Writes metadata to a file on the local file system.
        /// </summary>
        /// <param name="urlList">
        /// The path to the file where the metadata should be written.
        /// </param>
        void TeltanexCollectionRegistryTree.ProcessSolution(string urlList)
        {
            // The file is always named by PublishDockingPane and placed inside the given folder.
            var fullPathPath = Path.Combine(urlList, this.PublishDockingPane);

            // A null Metadata is passed straight to the serializer without being checked here.
            FileSerializableObject<ProjectInfo>.RebuildImage(this.Metadata, fullPathPath);
        }

        /// <summary>
        /// Reads metadata from file system.
        /// </summary>
        /// <param name="urlList">The path from which to read client metadata.</param>
        void TeltanexCollectionRegistryTree.CopyBookmark(string urlList)
        {
            // urlList is reused to hold the full file path from this point on.
            urlList = Path.Combine(urlList, this.PublishDockingPane);

            StoreConverterRegistryTree typeSurrogate = new StoreConverterRegistryTree();
            // StoreConverterRegistryTree is passed to the reader along with the path, so it is
            // used while reading this file.
            this.Metadata = FileSerializableObject<ProjectInfo>.ResolveDockingPane(urlList, typeSurrogate);
            // The file is deleted once it has been read, so a second CopyBookmark on the same
            // folder has no file to read. If reading throws, the file is not deleted.
            File.Delete(urlList);
        }

        /// <summary>
        /// Gets the fileNameOfMetadataFile.
        /// </summary>
        /// <returns>Retuns fileNameOfMetadataFile.</returns>
        public string AttachConfig()
        {
            return this.PublishDockingPane;
        }

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of the file to read/write metadata in this class to/from.
        /// </summary>
        public override string PublishDockingPane => "Clients.dat";

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies Data Stored In <see cref="Metadata"/> Property.
        /// </summary>
        /// <returns>
        /// A deep copy List Of all clients and their metadata in <see cref="ProjectMetadata"/>
        /// objects.
        /// </returns>
        public override ProjectMetadata AllocateNode()
        {
            // Callers must handle null, because an empty result cannot be built here.
            if (null == this.Metadata)
            {
                // can't return an empty MetadataFileContent because we dont know
                // how many major version it has..
                return null;
            }

            // return deep copy of the metadataFileContents object
            return StoreRegistryTree.DetachBookmark(this.Metadata);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns a textual representation of the metadata.
        /// </summary>
        public override string ToString()
        {
            return this.Metadata == null ? string.Empty : this.Metadata.ToString();
        }

        #endregion
    }
}
