namespace RehearseMode
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes;

    using System;

    /// <summary>A group designer token.</summary>
    internal class GroupDesignerAspectToken
    {
        /// <summary>The controls.</summary>
        private static readonly List<ConfigSerializerAspectToken> queryID = new List<ConfigSerializerAspectToken>();

        /// <summary>Gets the controls.</summary>
        /// <value>The controls.</value>
        public static ConfigSerializerAspectToken[] UncheckAction
        {
            get 
            {
                lock (queryID)
                {
                    // A copy is returned, so callers can enumerate it without holding the lock.
                    return queryID.ToArray();
                }
            }
        }

        /// <summary>Gets the active controls.</summary>
        /// <value>The active controls.</value>
        public static ConfigSerializerAspectToken[] ExitXmlFile
        {  
            get
            {
                 lock (queryID)
                 {
                     // A control whose SaveStub is 0 is left out; the rest are ordered by
                     // SaveStub, lowest first.
                     return
                         queryID.Where(e => e.SaveStub != 0).
                             OrderBy(e => e.SaveStub).
                             ToArray();
                 }
            }
        }

        /// <summary>Registers a control.</summary>
        /// <param name="queryID">The query ID.</param>
        public void SearchComponent(ConfigSerializerAspectToken queryID)
        {
            lock (GroupDesignerAspectToken.queryID)
            {
                GroupDesignerAspectToken.queryID.Add(queryID);
                // The handler is attached inside the lock, so a control is never in the list
                // without its change handler.
                queryID.uriCache += ShowDevice;
            }

            // The events are raised after the lock is released, so a handler can call back into
            // this class without deadlocking.
            SaveStub(queryID);
            SortVector();
        }

        /// <summary>Unregisters a control.</summary>
        /// <param name="queryID">The query ID.</param>
        public void UncheckRegistry(ConfigSerializerAspectToken queryID)
        {
            lock (GroupDesignerAspectToken.queryID)
            {
                queryID.uriCache -= ShowDevice;
                // The handler is detached before the control is removed, so a removed control
                // cannot raise a change afterward.
                GroupDesignerAspectToken.queryID.Remove(queryID);
            }

            ReplaceToolbar(queryID);
            SortVector();
        }

        /// <summary>Handles a change of a control.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <param name="activeFont">The active font.</param>
        private void ShowDevice(object queryID, IntValueEventArgs activeFont)
        {
            // Any value change of a single control is reported as a change of the whole control
            // set.
            SortVector();
        }

        /// <summary>Event queue for all listeners interested in ControlChanged events. </summary>
        public static event EventHandler<PackageQueueAspectToken> activeFont;

        /// <summary>Invokes the active font.</summary>
        /// <param name="queryID">The query ID.</param>
        private void SaveStub(ConfigSerializerAspectToken queryID)
        {
            var eh = activeFont;

            if (eh != null)
            {
                eh(this, new PackageQueueAspectToken(queryID));
            }
        }

        /// <summary>Event queue for all listeners interested in ControlRemoved events. </summary>
        public static event EventHandler<PackageQueueAspectToken> sessionCache;

        /// <summary>Replace toolbar.</summary>
        /// <param name="queryID">The query ID.</param>
        private void ReplaceToolbar(ConfigSerializerAspectToken queryID)
        {
            var eh = sessionCache;

            if (eh != null)
            {
                eh(this, new PackageQueueAspectToken(queryID));
            }
        }

        /// <summary>Event queue for all listeners interested in ControlSetChanged events. </summary>
        public static event EventHandler uriHandle;

        /// <summary>Sort vector.</summary>
        public void SortVector()
        {
            var eh = uriHandle;

            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }
    }
}
