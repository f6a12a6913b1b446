using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Stores the settings of a single tile query.
    /// </summary>
    public class AssemblyStackRegistryTree
    {
        /// <summary>
        /// Id of the queried tile.
        /// </summary>
        private int urlList;

        /// <summary>
        /// The query mode.
        /// </summary>
        private QueryMode cancelInitialized;

        /// <summary>
        /// The show mode.
        /// </summary>
        private ShowMode parentVersion;

        /// <summary>
        /// Indicates whether the query is an update.
        /// </summary>
        private bool childUrl;

        /// <summary>
        /// The parameter names do not match their targets: the bool becomes the update flag, the
        /// QueryMode the query mode and the ShowMode the show mode.
        /// </summary>
        public AssemblyStackRegistryTree(int urlList, bool cancelInitialized, QueryMode parentVersion, ShowMode childUrl)
        {
            // Each value goes through a private setter, so the record is fixed once it is built.
            this.QueriedTileId = urlList;
            this.QueryMode = parentVersion;
            this.ShowMode = childUrl;
            this.IsQueryUpdate = cancelInitialized;
        }

        /// <summary>
        /// Gets the id of the queried tile.
        /// </summary>
        public int QueriedTileId
        {
            get
            {
                return this.urlList;
            }

            private set
            {
                this.urlList = value;
            }
        }

        /// <summary>
        /// Gets the query mode.
        /// </summary>
        public QueryMode QueryMode
        {
            get
            {
                return this.cancelInitialized;
            }

            private set
            {
                this.cancelInitialized = value;
            }
        }

        /// <summary>
        /// Gets the show mode.
        /// </summary>
        public ShowMode ShowMode
        {
            get
            {
                return this.parentVersion;
            }

            private set
            {
                this.parentVersion = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the query is an update.
        /// </summary>
        public bool IsQueryUpdate
        {
            get
            {
                return this.childUrl;
            }

            private set
            {
                this.childUrl = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the query mode is <see cref="PRIRORA.NetworkTypes.QueryMode.RegisterTrigger"/>.
        /// </summary>
        public bool UnregisterEditor
        {
            get
            {
                // These flags are derived from the stored modes each time and are never stored
                // themselves.
                return this.QueryMode == QueryMode.RegisterTrigger;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the query mode is <see cref="PRIRORA.NetworkTypes.QueryMode.RegisterQuery"/>.
        /// </summary>
        public bool InsertPane
        {
            get
            {
                return this.QueryMode == QueryMode.RegisterQuery;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the show mode is <see cref="PRIRORA.NetworkTypes.ShowMode.ShowFolder"/>.
        /// </summary>
        public bool LoadControl
        {
            get
            {
                return this.ShowMode == ShowMode.ShowFolder;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the show mode is <see cref="PRIRORA.NetworkTypes.ShowMode.ShowProject"/>.
        /// </summary>
        public bool QuoteOptions
        {
            get
            {
                return this.ShowMode == ShowMode.ShowProject;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the show mode is <see cref="PRIRORA.NetworkTypes.ShowMode.ShowSolution"/>.
        /// </summary>
        public bool NavigateSolution
        {
            get
            {
                return this.ShowMode == ShowMode.ShowSolution;
            }
        }
    }
}
