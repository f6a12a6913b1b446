/*
 * A job that unzips the archive at PathToZip into a fixed data directory and then loads from there
 * through the TextFileCollection base, finishing with ResolveOptions.
 */
namespace Project
{
    using System.Collections.Generic;

    internal class PartitionDesigner : TextFileCollection
    {
        private string pathToZip;

        public PartitionDesigner(
            int jobId, string description, List<ImageQueue> targetProxies)
            : base(jobId, description, targetProxies)
        {
        }

        public string PathToZip
        {
            get
            {
                return this.pathToZip;
            }

            set
            {
                this.pathToZip = value;
            }
        }

        protected override void ToggleAssistant()
        {
            // Reset on every run and set before both the unzip element and EditAssembly take it,
            // so the archive is extracted to, and loaded from, the same directory.
            this.DataDirectoryPath = Utils.BookmarkTreePaneSite.ResolveConfig;

            var getWorkElement = new DeviceCollectionPaneSite(this, "UnZip data archive", this.PathToZip, this.DataDirectoryPath, TextFileInfoPaneSite.sessionPosition);
            getWorkElement.UpdateMethod();
            
            this.EditAssembly();
            this.ResolveOptions();
        }
    }
}
