/*
 * Extends DiskConverter so that its displayed text switches between textEnabled and queryLength,
 * depending on query events from a PaneFactory. A query with BatchBuildTemplate set marks the
 * token active when the queried tile differs from its own tileId. An unquery, or a query without
 * that flag, clears it. Each state change calls CleanStub, and CheckForm writes the matching text
 * into nameHandle.sessionCache under propStoreLength.
 */
namespace GraphicsAssigner
{
    using AssignerGroups;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    public class XmlFileToken : DiskConverter
    {
        #region Fields

        private readonly int tileId;

        /// <summary>
        /// Is true only during a BatchBuildTemplate query for a different tile; it is read by
        /// CheckForm.
        /// </summary>
        private bool isActive;

        private readonly string textEnabled;
        #endregion

        #region Constructors and Destructors

        public XmlFileToken(
            string controlName,
            AssignerRegularity regularity,
            string listDialog,
            string uriString,
            int keyboardGroupFunction,
            int keyboardGroupId,
            string onHoldColourFile,
            bool onHoldBlink,
            PaneFactory target)
            : base(
                  controlName,
                  regularity,
                  listDialog,
                  keyboardGroupFunction,
                  onHoldColourFile,
                  onHoldBlink)
        {
            this.textEnabled = uriString;
            this.tileId = keyboardGroupId;

            // Subscribes both handlers for the lifetime of the target; this class never
            // unsubscribes them.
            target.OnQueryEvent += this.OnQuery;
            target.OnUnQueryEvent += this.OnUnQuery;
        }
        #endregion

        #region Event Handlers
        private void OnUnQuery()
        {
            this.isActive = false;
            this.CleanStub();
        }

        private void OnQuery(StreamLoader query)
        {
            // A query without BatchBuildTemplate always deactivates and refreshes, even if already
            // inactive.
            if (!query.BatchBuildTemplate)
            {
                this.isActive = false;
                this.CleanStub();
                return;
            }

            // Active means another tile was queried, for example tileId 4 with QueriedTileId 7 is
            // active, while QueriedTileId 4 is not.
            var active = !(this.tileId == query.QueriedTileId);

            // Skips CleanStub when the state is unchanged, so repeated queries for the same tile
            // cause no refresh.
            if (this.isActive == active)
            {
                return;
            }

            this.isActive = active;
            this.CleanStub();
        }
        #endregion

        #region Methods
        protected override void CheckForm()
        {
            base.CheckForm();

            lock (this.propStoreLength)
            {
                // Runs after the base CheckForm and overrides the text it may have set, using the
                // text for the current state.
                this.nameHandle.sessionCache = this.isActive ? this.textEnabled : this.queryLength;
            }
        }
        #endregion
    }
}
