/*
 * Abstract block type that keeps its own list of input blocks: both constructors pass the manager
 * and index to PathLayout and build a private list. That list is exposed to callers only through a
 * read-only view.
 */
using System.Collections.Generic;

namespace AudioEngine

{
    public abstract class ConnectionEditor : PathLayout, GroupDictionary
    {
        /// <param name="urlList">parent connection manager</param>
        /// <param name="cancelInitialized">block index</param>
        /// <param name="parentVersion">input block</param>
        protected ConnectionEditor(BuilderOptions urlList, int cancelInitialized, ContextProvider parentVersion)
            :
                base(urlList, cancelInitialized)
        {
            // The single-input constructor wraps its one input in a new list, so a null argument
            // becomes a null element rather than an empty list.
            categoryEnabled = new List<ContextProvider>();
            categoryEnabled.Add(parentVersion);
            
        }

        /// <param name="urlList">parent connection manager</param>
        /// <param name="cancelInitialized">block index</param>
        /// <param name="parentVersion">input blocks</param>
        public ConnectionEditor(BuilderOptions urlList, int cancelInitialized, List<ContextProvider> parentVersion)
            :
                base(urlList, cancelInitialized)
        {
            // Copies the caller's list, so later changes to it do not reach this block; a null
            // list throws from the List constructor.
            categoryEnabled = new List<ContextProvider>(parentVersion);
        }

        /// <summary>Input blocks(read-only collection) </summary>
        public IList<ContextProvider> ExtractMenuItem { get { return categoryEnabled.AsReadOnly(); } }

        private List<ContextProvider> categoryEnabled;
    }
}
