/*
 * Abstract base for controls that draw text on a display held in a DomainManagerServerLayout. On
 * disconnection it passes null to InsertEditor and false to NavigateStream before the base
 * handling runs. OpenControl fits text by trying candidate strings from longest to shortest
 * against a ProcessConverterServerLayout built from the display's FreeLine and ReplaceDisk. It
 * returns the first candidate that SaveMenu accepts.
 */
namespace USBTiles
{
    #region library
    using PRIRORA.AssignerLib;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.DisplayUtils;
    #endregion

    public abstract class MemoryContextServerLayout : AssignerControl
    {
        #region constructors
        protected MemoryContextServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, DomainManagerServerLayout firstName)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed)
        {
            this.idSet = firstName;
        }
        #endregion

        #region utilities
        public bool InTestMode
        {
            get
            {
                return this.cancelLength;
            }
            set
            {
                this.cancelLength = value;
            }
        }

        protected override void ProcessDisconnection()
        {
            this.idSet.InsertEditor(null);
            this.idSet.NavigateStream(false);
            base.ProcessDisconnection();
        }

        public override void Prepare(PrepareEventArgs e) { }

        /// <summary>
        /// Returns the first string that SaveMenu accepts, or null when the list is null or every
        /// candidate is rejected. Rejected entries are removed from the caller's list. Example: for
        /// ["Volume", "Vol"], "Volume" is tried first; if it is rejected, it is removed and "Vol"
        /// is tried with the last-candidate flag set, because Count is then 1.
        /// </summary>
        protected string OpenControl(System.Collections.Generic.List<string> nextPropStore, int syncObjectCache, int activeManager, int wrapperDisposed, int firstName, ProjectTableServerLayout.ControlOptionsServerLayout filterInitialized = ProjectTableServerLayout.ControlOptionsServerLayout.activeManager, bool timerInstance = true)
        {
            if (nextPropStore != null)
            {
                ProcessConverterServerLayout plocDataListOut = new ProcessConverterServerLayout(this.idSet.FreeLine, this.idSet.ReplaceDisk);
                while (nextPropStore.Count > 0)
                {
                    MemoryContextServerLayout.ComponentLayoutServerLayout locMatchedPloc = new MemoryContextServerLayout.ComponentLayoutServerLayout();
                    // Because the comparison is strict, the later string wins on a tie in length.
                    // The result is always an element of the list.
                    locMatchedPloc.nextPropStore = nextPropStore.Aggregate("", (string nextPropStoreLocDataLong, string syncObjectCacheLocDataLong) => (nextPropStoreLocDataLong.Length > syncObjectCacheLocDataLong.Length) ? nextPropStoreLocDataLong : syncObjectCacheLocDataLong);

                    if (locMatchedPloc.nextPropStore != null && plocDataListOut.SaveMenu(locMatchedPloc.nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized, timerInstance, System.Drawing.StringAlignment.Center, System.Drawing.StringAlignment.Center, nextPropStore.Count == 1, false, false))
                    {
                        return locMatchedPloc.nextPropStore;
                    }
                    // Removes every copy of the rejected string, so duplicates are not tried
                    // again, and each pass shrinks the list.
                    nextPropStore.RemoveAll(locMatchedPloc.LoadPage);
                }
            }
            return null;
        }

        sealed class ComponentLayoutServerLayout
        {
            public string nextPropStore;

            public bool LoadPage(string nextPropStore)
            {
                return nextPropStore == this.nextPropStore;
            }
        }
        #endregion
        protected readonly DomainManagerServerLayout idSet;
        bool cancelLength = false;
    }
}
