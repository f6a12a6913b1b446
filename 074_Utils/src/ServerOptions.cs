using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Start-up options that can be saved to and loaded from a file. Each flag defaults to false.
    /// </summary>
    public sealed class ServerOptions : FileSerializableObject<ServerOptions>
    {
        private bool _runOnConsole;
        private bool _showMenu;
        private bool _connectDsp;
        private bool _downloadCode;
        private bool _connectAsEngineer;

        #region Properties

        /// <summary>
        /// Pretend that we are still running under a console.
        /// </summary>
        /// <value>if <c>true</c> [pretend on a console]; otherwise, <c>false</c>.</value>
        public bool PretendOnAConsole
        {
            get { return _runOnConsole; }
            set { _runOnConsole = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show embedded setup menus].
        /// </summary>
        /// <value><c>true</c> if [show embedded setup menus]; otherwise, <c>false</c>.</value>
        public bool ShowEmbeddedSetupMenus
        {
            get { return _showMenu; }
            set { _showMenu = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [connect DSP].
        /// </summary>
        /// <value><c>true</c> if [connect DSP]; otherwise, <c>false</c>.</value>
        public bool ConnectToDsp
        {
            get { return _connectDsp; }
            set { _connectDsp = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [download firmware code]; otherwise, <c>false</c>.
        /// </summary>
        /// <value><c>true</c> if [download code]; otherwise, <c>false</c>.</value>
        public bool DownloadDspCode
        {
            get { return _downloadCode; }
            set { _downloadCode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [connect software as engineer]; otherwise, <c>false</c>.
        /// </summary>
        /// <value><c>true</c> if [connect as engineer]; otherwise, <c>false</c>.</value>
        public bool AllowTaCoAutoConnectAsEngineer
        {
            get { return _connectAsEngineer; }
            set { _connectAsEngineer = value; }
        }

        #endregion
    }
}
