namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.LoadClients
{
    using System.Collections.Generic;

    using Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.File;
    using Prirora.TreesPath.TreesPath.Project.ProjectLib;
    using Prirora.TreesPath.TreesPath.Project.Server.Network.Types;

    /// <summary>
    /// A work service that loads files after having extracted file
    /// from given archive.
    /// </summary>
    internal class SolutionSerializerRegistryTree : BuilderAttributeRegistryTree
    {
        #region Fields

        /// <summary>
        /// PathToZip must be set before UncheckReference runs; it is not set in the constructor.
        /// </summary>
        private string filterHandle;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionSerializerRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The ID of this work service.</param>
        /// <param name="cancelInitialized">A description for this work service.</param>
        /// <param name="parentVersion">The clients being loaded.</param>
        public SolutionSerializerRegistryTree(
            int urlList, 
            string cancelInitialized, 
            List<DeviceEventArgsRegistryTree> parentVersion)
            : base(urlList, cancelInitialized, parentVersion)
        {
            // Archives are always unpacked into this fixed working directory.
            this.DataDirectoryPath = Utils.PaneTokenStubLoader.DetachDrive;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the pathToZip to zip
        /// </summary>
        public string PathToZip
        {
            get { return this.filterHandle; }
            set { this.filterHandle = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// A method to perform the work of this work service.  It first
        /// unpacks the file and then calls base class version of work.
        /// </summary>
        protected override void UncheckReference()
        {
            // Unpacking must finish before SortWindow, which reads the unpacked metadata.
            var zip = new MemoryStackRegistryTree(this, "UnZip data archive", this.PathToZip, this.DataDirectoryPath, ServerEventArgsRegistryTree.cancelInitialized);
            // SortWindow must run before ToggleBitmap so that DataLoadWork has been assigned.
            zip.OrderIcon();

            // Load Appropiate WorkElements
            this.SortWindow();

            this.ToggleBitmap();
        }

        #endregion
    }
}
