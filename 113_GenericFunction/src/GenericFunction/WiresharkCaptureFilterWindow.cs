using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using PRIRORA.NetworkTypes;
using SsTrace = PRIRORA.Severity.SeverityTraceSource;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Creates an input helper tied to a specific <see cref="PaneScope"/>.
    /// </summary>
    public abstract class XmlFileHelper : ConnectionType
    {
        private readonly PaneScope uriAvailable;

        /// <summary>
        /// Registering here makes this helper one of the group that PaneScope keeps to at most one
        /// active button.
        /// </summary>
        protected XmlFileHelper(PaneScope nextPropStore, BoolValueEventArgs syncObjectCache)
            : base(syncObjectCache)
        {
            uriAvailable = nextPropStore;
            if (uriAvailable != null)
                uriAvailable.UncheckMethod(this);
        }

        internal override void CleanPlugin(ValueEventArgs nextPropStore)
        {
            bool bypass;
            // A helper with no group applies its new value directly.
            if (uriAvailable == null)
                bypass = true;
            else
            {
                BoolValueEventArgs newCV = (BoolValueEventArgs)nextPropStore;
                // While the project loader has pending items and DisposeWindow is false, the group
                // logic is skipped and the value is applied directly.
                if (GenericGrouping is ProjectLoader && ((ProjectLoader)GenericGrouping).FormatDialog().Any() && !((ProjectLoader)GenericGrouping).DisposeWindow)
                {
                    bypass = true;
                }
                else uriAvailable.DisableWindow(this, newCV.BoolValue, out bypass);
            }

            // The base applies the value only when the group allows it; otherwise the request is
            // dropped.
            if (bypass) base.CleanPlugin(nextPropStore);
        }
    }

    /// <summary>
    /// A helper object that gets passed to a <see cref="XmlFileHelper"/>
    /// upon creation. This helper makes sure that only one
    /// <see cref="XmlFileHelper"/> is active at a time. Creation of <see cref="PaneScope"/>s
    /// should be taken seriously -- should opt to using one of the helper
    /// implementations if possible.
    /// </summary>
    public class PaneScope
    {
        /// <summary>
        /// Flag that blocks re-entry, because turning other helpers off calls back into
        /// DisableWindow.
        /// </summary>
        private bool syncObjectCache;
        private XmlFileHelper activeManager;
        private bool wrapperDisposed;
        private readonly List<XmlFileHelper> nextPropStore = new List<XmlFileHelper>();

        /// <param name="nextPropStore">Whether this <see cref="XmlFileHelper"/> has a master,
        /// which should be the only one to report changes back to.</param>
        public PaneScope(bool nextPropStore = false)
        {
            wrapperDisposed = nextPropStore;
        }

        public IEnumerable<XmlFileHelper> PrintStub { get { return nextPropStore; } }

        public void QuoteReference()
        {
            wrapperDisposed = true;
        }
        public void UncheckMethod(XmlFileHelper nextPropStore)
        {
            this.nextPropStore.Add(nextPropStore);
        }

        public void GenerateDockingPane(XmlFileHelper nextPropStore)
        {
            activeManager = nextPropStore;
            QuoteReference();
        }

        internal void DisableWindow(XmlFileHelper nextPropStore, bool syncObjectCache, out bool activeManager)
        {
            // During a re-entrant call, only turning off is allowed, so nothing gets turned back
            // on.
            if (this.syncObjectCache)
            {
                if (syncObjectCache)
                {
                    activeManager = false;
                    return;
                }

                activeManager = true;
                return;
            }

            this.syncObjectCache = true;

            if (syncObjectCache)
            {
                // Turning one helper on turns every other active helper off. The true argument
                // marks these as nested changes.
                foreach (XmlFileHelper ac in this.nextPropStore)
                    if (ac != nextPropStore && ac.ChangeIcon.BoolValue)
                        ac.DisposeContext(BoolValueEventArgs.False, true);

                activeManager = true;
                this.syncObjectCache = false;
            }
            else
            {
                // Turning off is allowed only when a master exists and this helper is not it. The
                // master then turns back on if nothing else is on.
                if (wrapperDisposed && nextPropStore != this.activeManager)
                {
                    this.syncObjectCache = false;
                    if (this.activeManager != null && !this.nextPropStore.Any(z => z != nextPropStore && z.ChangeIcon.BoolValue))
                        this.activeManager.DisposeContext(BoolValueEventArgs.True, true);
                    activeManager = true;
                }
                else
                {
                    // Without a master, or when the master itself asks to turn off, the request is
                    // refused, so a button stays on.
                    activeManager = false;
                    this.syncObjectCache = false;
                }
            }
        }
    }
}
