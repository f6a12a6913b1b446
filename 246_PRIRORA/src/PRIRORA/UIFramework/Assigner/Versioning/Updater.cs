using System;

namespace PRIRORA.UIFramework.Assigner.Versioning
{
    /// <summary>
    /// Checks the versions of the components of one type and installs their updates. Its table of
    /// versions is filled from its <see cref="VersionDataCache"/>, again each time the cache changes.
    /// </summary>
    public abstract class Updater
    {
        private readonly object tableLock = new object();

        private VersionDataTable versionDataTable;

        private bool connected;

        /// <summary>
        /// Initializes a new instance of the <see cref="Updater"/> class.
        /// </summary>
        /// <param name="versionDataCache">The cache of the versions the components report.</param>
        protected Updater(VersionDataCache versionDataCache)
        {
            VersionDataCache = versionDataCache;
            VersionDataCache.DataChanged += OnVersionDataChanged;
        }

        /// <summary>
        /// Gets the type (an enum) of the components whose versions this updater handles.
        /// </summary>
        public abstract Type VersionedComponentType { get; }

        /// <summary>
        /// Gets or sets the handler that the progress of an update is shown on.
        /// </summary>
        public IHandlesProgress ProgressHandler { get; set; }

        /// <summary>
        /// Gets the cache of the versions the components report.
        /// </summary>
        protected VersionDataCache VersionDataCache { get; }

        /// <summary>
        /// Gets the table of the cached versions, one row a version; it is built from the cache
        /// when first read after the cache changed.
        /// </summary>
        public VersionDataTable VersionDataTable
        {
            get
            {
                lock (tableLock)
                {
                    if (versionDataTable == null)
                    {
                        var table = (VersionDataTable)Activator.CreateInstance(
                            typeof(VersionDataTable<>).MakeGenericType(VersionedComponentType));
                        VersionDataCache.AddToTable(table);
                        versionDataTable = table;
                    }

                    return versionDataTable;
                }
            }
        }

        /// <summary>
        /// Raised when the cache changed, so the table is built again when next read.
        /// </summary>
        public event EventHandler VersionDataTableChanged;

        /// <summary>
        /// Builds the assigner controls that receive the components' versions and send their
        /// updates, and assigns them to their functions; only the first call builds them.
        /// </summary>
        public void ConnectToServers()
        {
            lock (tableLock)
            {
                if (connected)
                {
                    return;
                }

                connected = true;
            }

            ConfigureAssignerControls();
        }

        /// <summary>
        /// Builds and assigns the updater's assigner controls.
        /// </summary>
        protected abstract void ConfigureAssignerControls();

        /// <summary>
        /// Starts the update of the component the specifier names.
        /// </summary>
        public abstract void DoUpdate(VersionedComponentSpecifier specifier);

        private void OnVersionDataChanged(object sender, EventArgs e)
        {
            lock (tableLock)
            {
                versionDataTable = null;
            }

            VersionDataTableChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
