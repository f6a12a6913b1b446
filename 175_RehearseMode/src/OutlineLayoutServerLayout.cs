/*
 * Keeps a process-wide list of PageStreamServerLayout stubs and reports changes to it through
 * static events. Adding or removing a stub updates the list under a lock, hooks or unhooks the
 * stub's outputLength notification, and then raises the added or removed event followed by
 * firstName. When a stub's ExitActivator drops to 0, wrapperDisposed fires before firstName; any
 * other input change raises firstName alone. The list and events are static while senders are
 * instances, so all instances share one registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    class OutlineLayoutServerLayout
    {
        /// <summary>
        /// The list is also its own lock object, and every read copies it under the lock, so
        /// callers iterate a snapshot.
        /// </summary>
        private static readonly List<PageStreamServerLayout> stubs = new List<PageStreamServerLayout>();
        public static PageStreamServerLayout[] DisconnectAspect
        {
            get
            {
                lock (stubs)
                    return stubs.ToArray();
            }
        }

        public static PageStreamServerLayout[] QuoteReference
        {
            get
            {
                // Drops stubs whose ExitActivator is 0 and sorts the rest in ascending order;
                // values 3, 0 and 1 give the stubs with 1 and then 3. OrderBy is stable, so equal
                // values keep insertion order.
                lock (stubs)
                    return stubs.Where(m => m.ExitActivator != 0).OrderBy(m => m.ExitActivator).ToArray();
            }
        }

        public void UncheckMethod(PageStreamServerLayout m)
        {
            lock (stubs)
            {
                stubs.Add(m);
                // Subscribing inside the lock means a listed stub always has its handler attached.
                m.outputLength += StubInputChangedHandler;
            }

            // Events are raised after the lock is released, so handlers run without holding it.
            OnDomainStubAdded(m);
            AttachNode();
        }

        public void GenerateDockingPane(PageStreamServerLayout m)
        {
            lock (stubs)
            {
                m.outputLength -= StubInputChangedHandler;
                // Removing a stub that is not listed changes nothing, but the removed event and
                // firstName still fire.
                stubs.Remove(m);
            }

            OnDomainStubRemoved(m);
            AttachNode();
        }

        void StubInputChangedHandler(object sender, IntValueEventArgs e)
        {
            var m = (PageStreamServerLayout)sender;

            // A stub at 0 also leaves the QuoteReference view, which wrapperDisposed reports
            // before the general change event.
            if(m.ExitActivator == 0)
            {
                OnDomainStubDeleted(m);
            }

            AttachNode();
        }

        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "This is an event.")]
        public static event EventHandler<ControlTypeServerLayout> syncObjectCache;

        private void OnDomainStubAdded(PageStreamServerLayout m)
        {
            var handler = syncObjectCache;
            if (handler != null)
                handler(this, new ControlTypeServerLayout(m));
        }

        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "This is an event.")]
        public static event EventHandler<ControlTypeServerLayout> activeManager;

        private void OnDomainStubRemoved(PageStreamServerLayout m)
        {
            var handler = activeManager;
            if (handler != null)
                handler(this, new ControlTypeServerLayout(m));
        }

        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "This is an event.")]
        public static event EventHandler<ControlTypeServerLayout> wrapperDisposed;

        private void OnDomainStubDeleted(PageStreamServerLayout m)
        {
            var handler = wrapperDisposed;
            if (handler != null)
                handler(this, new ControlTypeServerLayout(m));
        }

        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "This is an event.")]
        public static event EventHandler firstName;

        public void AttachNode()
        {
            var handler = firstName;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
