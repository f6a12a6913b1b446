namespace Project
{
    using System.Collections.Generic;

    using PRIRORA.ProjectLib;
    using PRIRORA.TempestUtils;

    /// <summary>
    /// CreateCollectionActivityQueue for loading new client from the background ProjectData, it unzip the ProjectData zip file and
    /// then loads the client from the Client path as the currentKeywords CreateCollectionActivityQueue forms part of a
    /// LoadAllCommand for LoadTypes of NewApp or NewClientType.
    /// This is exactly the same as DialogInvokerActivityQueue insomuch as it needs to determine the version of the
    /// loadable data. It's covered by a specific version 1 load handler which is backwards compatible with v1.16
    /// showfiles.
    /// </summary>
    internal class MemoryAttributeActivityQueue : DialogActivityQueue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryAttributeActivityQueue" /> class.
        /// </summary>
        /// <param name="position">
        /// The identifier for this work element.
        /// </param>
        /// <param name="text">
        /// A description of this work required for tracing.
        /// </param>
        /// <param name="firstUserData">
        /// The client to action.
        /// </param>
        public MemoryAttributeActivityQueue(int position, string text, List<ProxyClient> firstUserData)
            : base(position, text, firstUserData)
        {
            // Data always comes from the temp directory here, because DoTheWork unzips into it.
            this.DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        /// <summary>
        /// Gets or sets the path to zip.
        /// </summary>
        public string PathToZip { get; set; }

        /// <summary>
        /// The method called by the process queue to perform the required task. It causes the ArchiveComponent
        /// unZip operation to be scheduled, runs it and then calls back to its queue to schedule the appropriate
        /// unique Load operation for the
        /// tagname and data version of this loaded archive.
        /// </summary>
        protected override void DoTheWork()
        {
            // PathToZip must be set before this element runs, since the constructor does not set
            // it.
            var uncompressWork = new ZipWorkElement(
                this,
                "UnZip data archive",
                this.PathToZip,
                this.DataDirectoryPath,
                ZipMode.Uncompress);
            // The unzip must finish before CloneContext, because the metadata and data files are
            // read from the extracted directory.
            uncompressWork.Run();

            this.CloneContext();

            this.NavigateStub();
        }
    }
}
