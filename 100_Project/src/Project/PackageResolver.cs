namespace Project
{
    using System.IO;

    using PRIRORA.NetworkTypes.DirectData;

    using PRIRORA.DisplayUtils.DisplayNames;
    using PRIRORA.ProjectLib;

    /// <summary>
    /// caches proxy clients to the Clients.dat file. This is a single file in a recordings directory.
    /// </summary>
    public class PackageResolver : SymbolCollection, IProjectFile
    {
        /// <summary>
        /// The cache to save to the file in the recordings directory.
        /// </summary>
        private ProjectInfo projectInfo;

        /// <summary>
        /// Gets or sets the cache this object represents.
        /// </summary>
        public ProjectInfo Metadata
        {
            get
            {
                return this.projectInfo;
            }

            set
            {
                this.projectInfo = value;
            }
        }

        /// <summary>
        /// saves the cache to the provided directory path.
        /// </summary>
        /// <param name="dataDirectoryPath">The directory path to save the cache in.</param>
        void IProjectFile.SaveToFileSystem(string dataDirectoryPath)
        {
            // Writes the metadata to the fixed file name inside the given directory.
            PRIRORA.UtilsLib.FileSerializableObject<ProjectInfo>.UnregisterProcess(Metadata, Path.Combine(dataDirectoryPath, this.DetachMenu));
        }

        /// <summary>
        /// loads the client cache from the provided directory path.
        /// </summary>
        /// <param name="dataDirectoryPath">The directory path to load the cache from.</param>
        void IProjectFile.LoadFromFileSystem(string dataDirectoryPath)
        {
            // The parameter is reused to hold the full file path from here on.
            dataDirectoryPath = Path.Combine(dataDirectoryPath, this.DetachMenu);
            this.Metadata = PRIRORA.UtilsLib.FileSerializableObject<ProjectInfo>.Exit(dataDirectoryPath);
            // The file is deleted right after it is read, so each saved cache can be loaded once
            // only; a second load finds no file.
            File.Delete(dataDirectoryPath);
        }

        /// <summary>
        /// Gets the element's definition.
        /// </summary>
        /// <returns>the elements file name without any path.</returns>
        public string ItemDetails()
        {
            return this.DetachMenu;
        }

        /// <summary>
        /// The file name to save the client cache to and to load it from.
        /// </summary>
        public override string DetachMenu
        {
            get { return "Clients.dat"; }
        }

        /// <summary>
        /// converts this to a serializable version.
        /// </summary>
        /// <returns>serializable version of this.</returns>
        public override ProjectMetadata SearchServer()
        {
            // Returns null when no metadata has been set, so callers must handle a missing cache.
            if (this.Metadata != null)
            {
                var metadata = new ProjectMetadata();

                metadata.MajorVersion = this.Metadata.MajorVersion;

                metadata.MinorVersion = this.Metadata.MinorVersion;

                metadata.SystemModel = this.Metadata.SystemModel;

                metadata.SavedClients = this.Metadata.ProxyClients;

                metadata.SystemSoftwareVersionsStr = this.Metadata.SystemSoftwareVersion;

                metadata.FullPathOnDisk = this.Metadata.FullPath;

                metadata.IsTemplateFile = this.Metadata.IsSystemTemplate;

                // The sample rate shown here is always the Off value, whatever the saved project
                // used.
                metadata.SystemInfoStr = ProjectMetadata.MakeSystemInfoStr(this.Metadata.SystemModel.ToString(), SampleRateDisplayNames.ToDisplayName(PRIRORA.NetworkTypes.SampleRate.Off_0Hz));

                return metadata;
            }

            return null;
        }

        /// <summary>
        /// Returns the current cache as a string. Rather of use in the GUI.
        /// </summary>
        /// <returns>the current cache.</returns>
        public override string ToString()
        {
            return this.Metadata == null ? string.Empty : this.Metadata.ToString();
        }
    }
}
