using PRIRORA.Blacklight;

/*
    External 051 card firmware update: blacklight port
 */

namespace AudioEngine
{
    /// <summary>
    /// External 051 card firmware update.
    ///
    /// Each card position in the blacklight port
    /// is represented by a GroupTree (card update patch).
    /// </summary>
    internal class ServerStream
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="blacklightPortIndex">Blacklight port index.</param>
        public ServerStream(int blacklightPortIndex)
        {
            BlacklightPortIndex = blacklightPortIndex;

            // Each port always has two positions: index 0 is the lower card and index 1 is the
            // upper.
            GroupTree[] cards = new GroupTree[2];
            cards[0] = new GroupTree(BlacklightPortIndex, ReferenceHelper.urlList);
            cards[1] = new GroupTree(BlacklightPortIndex, ReferenceHelper.cancelInitialized);
            _cards = cards;
        }

        /// <summary>
        /// These values are passed on as the assigner's sub-index, so they must not change.
        /// </summary>
        internal enum ReferenceHelper
        {
            urlList = 1,
            cancelInitialized = 2
        }

        #region Public properties

        public int BlacklightPortIndex { get; private set; }
        #endregion
        
        #region Update status events
        /// <summary>
        /// Every status event goes to both positions, and each one decides for itself whether it
        /// applies.
        /// </summary>
        public void DetachBookmark(BlacklightStatusEventArgs status) 
        {
            foreach (GroupTree groupTree in _cards)
            {
                groupTree.SplitStore(status);
            }
        }

        #endregion
        
        internal void JoinAspect()
        {
            foreach (GroupTree groupTree in _cards)
            {
                groupTree.NavigateSolution();
            }
        }
        
        #region Internal & private members   
        internal GroupTree[] _cards;
        #endregion  
    }
}
