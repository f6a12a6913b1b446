using PRIRORA.TempestUtils;
using PRIRORA.ProjectLib;
using System.Collections.Generic;
using PRIRORA.Severity;

namespace Project {
    /// <summary>
    /// Load data from file and populate clients with it.
    /// </summary>
    internal class OutlineSiteEditorSerializer : EmulatorListEditorSerializer {
        #region Private Fields

        private string pathToZip;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="parent">ParentWindow for the WorkElement</param>
        /// <param name="description">Descriptive string giving details of this WorkElement</param>
        /// <param name="clients">ProxyClients to act on</param>
        public OutlineSiteEditorSerializer(int parent, string description, List<ProxyClient> clients) :
                base(parent, description, clients) {
            // The temp directory is fixed here; the archive is unpacked into it and read from it.
            DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the zip file path for this WorkElement.
        /// </summary>
        public string PathToZip {
            get {
                return pathToZip;
            }

            set {
                pathToZip = value;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Override of WorkElement.DoTheWork
        /// </summary>
        protected override void DoTheWork() {
            // PathToZip must be set before Run; the constructor does not set it.
            ZipWorkElement collectChildren = new ZipWorkElement(this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress);
            collectChildren.Run();

            PrintProject();
            FreeToolbar();
        }

        #endregion Protected Methods

    } // end class
} // end namespace
