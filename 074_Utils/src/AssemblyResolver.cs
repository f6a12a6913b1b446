namespace PRIRORA.UtilsLib
{
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Persisted flags; their storage and loading come from FileSerializableObject.
    /// </summary>
    public sealed class AssemblyResolver : FileSerializableObject<AssemblyResolver>
    {
        /// <summary>
        /// All flags default to false until loaded or set.
        /// </summary>
        private bool pretendOnAConsole;
        private bool showEmbeddedSetupMenus;
        private bool connectToDsp;
        private bool downloadDspCode;
        private bool allowTaCoAutoConnectAsEngineer;
        public AssemblyResolver()
        {
        }

        /// <summary>
        /// Allows the collection to pretend its on a console appilcation.
        /// </summary>
        public bool PretendOnAConsole
        {
            get
            {
                return pretendOnAConsole;
            }
            set
            {
                pretendOnAConsole = value;
            }
        }

        /// <summary>
        /// Allows the modules to display menus embedded inside the DLL.
        /// </summary>
        public bool ShowEmbeddedSetupMenus
        {
            get
            {
                return showEmbeddedSetupMenus;
            }
            set
            {
                showEmbeddedSetupMenus = value;
            }
        }

        /// <summary>
        /// Whether to connect to the DSP.
        /// </summary>
        public bool ConnectToDsp
        {
            get
            {
                return connectToDsp;
            }
            set
            {
                connectToDsp = value;
            }
        }

        /// <summary>
        /// Whether to download DSP code.
        /// </summary>
        public bool DownloadDspCode
        {
            get
            {
                return downloadDspCode;
            }
            set
            {
                downloadDspCode = value;
            }
        }

        /// <summary>
        /// Whether TaCo may auto-connect as engineer.
        /// </summary>
        public bool AllowTaCoAutoConnectAsEngineer
        {
            get
            {
                return allowTaCoAutoConnectAsEngineer;
            }
            set
            {
                allowTaCoAutoConnectAsEngineer = value;
            }
        }
    }
}
