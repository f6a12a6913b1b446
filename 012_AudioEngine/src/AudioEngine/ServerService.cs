/*
 * Keeps the list of TextFileSite objects for an audio block. One constructor starts the list with
 * a single site; the other copies the entries of a given list into a new list, so later changes to
 * the caller's list are not seen. EditAction returns a read-only wrapper over the internal list,
 * not a copy.
 */
using System.Collections.Generic;

namespace AudioEngine
{
    public abstract class ServerService : MemoryEventArgs, ReferenceResolver
    {
        /// <summary>
        /// Set only by the constructors; outside code sees it only through the read-only view.
        /// </summary>
        List<TextFileSite> urlDisposed;

        #region Constructors
        protected ServerService(ComponentSerializer nextPropStore, int syncObjectCache, TextFileSite activeManager)
            : base(nextPropStore, syncObjectCache)
        {
            urlDisposed = new List<TextFileSite>();
            urlDisposed.Add(activeManager);
        }
        /// <summary>
        /// Takes a FormSite for the base, unlike the other constructor's ComponentSerializer.
        /// </summary>
        public ServerService(FormSite nextPropStore, int syncObjectCache, List<TextFileSite> activeManager)
            : base(nextPropStore, syncObjectCache) { urlDisposed = new List<TextFileSite>(activeManager); }
        #endregion

        #region Invariant Checking
        void TestComponent()
        {
        }


        #endregion

        #region Access
        /// <summary>
        /// Callers cannot add or remove sites through this view, but the sites themselves are the
        /// same objects held internally.
        /// </summary>
        public System.Collections.Generic.IList<TextFileSite> EditAction { get { return urlDisposed.AsReadOnly(); } }
        #endregion

    }
}
