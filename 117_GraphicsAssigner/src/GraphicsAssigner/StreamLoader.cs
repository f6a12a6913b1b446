using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIConfig;
using USBTiles;

namespace GraphicsAssigner
{
    /// <summary>
    /// Simple assigner to provide a mapping from a standard queried source
    /// to some logical switch with known internal index.
    /// </summary>
    public class StreamLoader
    {
        /// <summary>
        /// The current queried source.
        /// </summary>
        private int queriedTileId = 0;

        /// <summary>
        /// The current mode.
        /// </summary>
        private QueryMode queryMode;

        /// <summary>
        /// The current source mode.
        /// Reject: use configured device regulars
        /// Enable: use current console regulars
        /// Mix: use a combination of base regulars.
        /// </summary>
        private ShowMode showMode;

        /// <summary>
        /// indicates whether this is a query update.
        /// </summary>
        private bool isQueryUpdate;

        public StreamLoader(int queriedTileId, bool isQueryUpdate, QueryMode queryMode, ShowMode showMode)
        {
            // Assigned through the private setters, so all four values are fixed once the object
            // is built.
            this.QueriedTileId = queriedTileId;
            this.QueryMode = queryMode;
            this.ShowMode = showMode;
            this.IsQueryUpdate = isQueryUpdate;
        }

        /// <summary>
        /// Gets or sets the current index.
        /// </summary>
        public int QueriedTileId
        {
            get
            {
                return this.queriedTileId;
            }
            private set
            {
                this.queriedTileId = value;
            }
        }

        /// <summary>
        /// Gets or sets the peak mode.
        /// </summary>
        public QueryMode QueryMode
        {
            get
            {
                return this.queryMode;
            }
            private set
            {
                this.queryMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the source mode.
        /// </summary>
        public ShowMode ShowMode
        {
            get
            {
                return this.showMode;
            }
            private set
            {
                this.showMode = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not this is an update to the queried data.
        /// </summary>
        public bool IsQueryUpdate
        {
            get
            {
                return this.isQueryUpdate;
            }
            private set
            {
                this.isQueryUpdate = value;
            }
        }

        /// <summary>
        /// Gets whether the query mode is blocked.
        /// </summary>
        public bool BatchBuildTemplate
        {
            get
            {
                // Blocked and Unblocked are checked separately, so if QueryMode has any other
                // value both flags can be false at the same time.
                return this.QueryMode == QueryMode.Blocked;
            }
        }

        /// <summary>
        /// Gets whether the query mode is unblocked.
        /// </summary>
        public bool SortPlugin
        {
            get
            {
                return this.QueryMode == QueryMode.Unblocked;
            }
        }

        /// <summary>
        /// Gets whether or not this is the configured device mode.
        /// </summary>
        public bool UncheckAction
        {
            get
            {
                // The three ShowMode flags are mutually exclusive; at most one of them is true.
                return this.ShowMode == ShowMode.Reject;
            }
        }

        /// <summary>
        /// Gets whether we are using current console.
        /// </summary>
        public bool ExitXmlFile
        {
            get
            {
                return this.ShowMode == ShowMode.Enable;
            }
        }

        /// <summary>
        /// Whether we are using a mixed method.
        /// </summary>
        public bool SearchComponent
        {
            get
            {
                return this.ShowMode == ShowMode.Mix;
            }
        }

        /// <summary>
        /// Gets the internal index of the mixed peak meter.
        /// </summary>
        public int UncheckRegistry
        {
            get
            {
                // One more than the ReplaceWindow result; for example, a result of 4 gives
                // internal index 5.
                return TemplateInfoAspectToken.ReplaceWindow(this.QueriedTileId) + 1;
            }
        }
    }
}
