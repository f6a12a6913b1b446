/*
 * An encoder control whose display side has a second feed of prepare and value events arriving
 * through RegistrySettingsServerLayout. The latest of these are kept in fields and sent again
 * after each Prepare, but only while the output built by the last base Prepare is valid. While it
 * is invalid, HideLine suppresses them, both on arrival and after Prepare.
 */
namespace USBTiles
{
    #region library
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using System.Collections.Generic;
    #endregion

    public class StreamResolverServerLayout : QueueServiceServerLayout, RegistrySettingsServerLayout
    {
        #region constructors
        public StreamResolverServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, AddinQueueServerLayout firstName, LineLoaderServerLayout filterInitialized, FunctionInvokerServerLayout timerInstance = null)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized, timerInstance) { }
        public StreamResolverServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, AddinQueueServerLayout firstName, LineLoaderServerLayout filterInitialized, IEnumerable<FunctionInvokerServerLayout> timerInstance)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized, timerInstance)
        { }
        #endregion

        #region private utilities
        private bool HideLine
        {
            get
            {
                // Before the first Prepare, rootContainer is null and the line counts as shown.
                return this.rootContainer != null && this.rootContainer.OutputValid == OutputValidity.Invalid;
            }
        }
        #endregion

        #region implementation RegistrySettingsServerLayout
        void RegistrySettingsServerLayout.BatchBuildDirectory(PrepareEventArgs nextPropStore)
        {
            // The value is stored even while hidden, so a later Prepare that makes the output
            // valid again can show it.
            this.keywordsDisposed = nextPropStore;
            if (!this.HideLine)
            {
                this.AttachAddin(nextPropStore);
            }
        }

        void RegistrySettingsServerLayout.ClearComponent(ValueEventArgs nextPropStore)
        {
            this.uriInstance = nextPropStore;
            if (!this.HideLine)
            {
                this.SortOptions(nextPropStore);
            }
        }
        #endregion

        #region overrides
        public override void Prepare(PrepareEventArgs e)
        {
            // The base Prepare runs first because it rebuilds rootContainer, which HideLine then
            // reads, and because it sends its own prepare data and LED state before these are sent
            // again.
            base.Prepare(e);

            if (!this.HideLine)
            {
                this.AttachAddin(this.keywordsDisposed);
                this.SortOptions(this.uriInstance);
            }
        }
        #endregion

        #region data
        private PrepareEventArgs keywordsDisposed;
        private ValueEventArgs uriInstance;
        #endregion
    }
}
