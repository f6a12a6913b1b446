/*
 * Forwards every non-null displayed value unchanged to a PaneQueueServerLayout given at
 * construction. Prepare does nothing, and a null event never reaches OpenToolbox.
 */
namespace USBTiles
{
    #region library
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    #endregion

    public class SelectionSerializerServerLayout : AssignerControl
    {
        #region constructors
        public SelectionSerializerServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, PaneQueueServerLayout firstName)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed)
        {
            this.previousValues = firstName;
        }
        #endregion

        #region overrides
        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            // Unlike ActivityResolverServerLayout, no tag is passed, so the target receives only
            // the value.
            if (e != null)
                this.previousValues.OpenToolbox(e);
        }
        #endregion

        #region data
        private readonly PaneQueueServerLayout previousValues;
        #endregion
    }
}
