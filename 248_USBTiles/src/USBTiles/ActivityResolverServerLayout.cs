/*
 * Forwards each non-null displayed value to a PaneQueueServerLayout given at construction, always
 * together with the AssistantHelperServerLayout value that was fixed at construction. Prepare does
 * nothing.
 */
namespace USBTiles
{
    #region library
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    #endregion

    public class ActivityResolverServerLayout : AssignerControl
    {
        #region constructors
        public ActivityResolverServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, PaneQueueServerLayout firstName, AssistantHelperServerLayout filterInitialized)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed)
        {
            this.previousValues = firstName;
            this.activeUrl = filterInitialized;
        }
        #endregion

        #region overrides
        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            if (e != null)
            {
                // The tag stored at construction goes with every value, so OrderBuilder gets the
                // same tag on each call; a null event never reaches it.
                this.previousValues.OrderBuilder(this.activeUrl, e);
            }
        }
        #endregion

        public enum AssistantHelperServerLayout
        {
            nextPropStore,
            syncObjectCache,
            activeManager,
        }

        #region data
        private readonly PaneQueueServerLayout previousValues;
        private readonly AssistantHelperServerLayout activeUrl;
        #endregion
    }
}
