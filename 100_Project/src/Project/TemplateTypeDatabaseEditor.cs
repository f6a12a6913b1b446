/*
 * Loads clients from a zip archive. DoTheWork extracts PathToZip into the project temp directory,
 * then the inherited CleanDirectory reads its metadata and runs the loader for its major version.
 * Finally, UnregisterDrive is called. PathToZip must be set before Run.
 */
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    using System.Collections.Generic;

    internal class TemplateTypeDatabaseEditor : ActionScopeDatabaseEditor
    {
        #region PAPrivateInterfaces

        private string pathToZip;

        #endregion PAPrivateInterfaces

        #region PAPublicInterfaces

        public string PathToZip
        {
            get
            {
                return pathToZip;
            }

            set
            {
                pathToZip = value;
            }
        }

        public TemplateTypeDatabaseEditor(int position, string description, List<ProxyClient> clients)
            : base(position, description, clients)
        {
            // Set here because CleanDirectory reads metadata from DataDirectoryPath, which must be
            // the directory the archive is extracted into.
            DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        #endregion PAPublicInterfaces

        #region PAProtectedInterfaces

        /// <summary>
        /// Run the client queue loading process.
        /// </summary>
        protected override void DoTheWork()
        {
            /* Extract data file to temp dir */
            ZipWorkElement unzipWork = new ZipWorkElement(this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress);
            unzipWork.Run();
            
            CleanDirectory();
            UnregisterDrive();
        }
        #endregion PAProtectedInterfaces
    }
}
