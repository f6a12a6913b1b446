using System;
using PRIRORA.SolraLor;

namespace RehearseMode
{
    /// <summary>
    /// Event arguments carrying the old and the new path I/O
    /// </summary>
    sealed class ActionQueueSymbolSite : EventArgs
    {
        #region Public properties
        /// <summary>
        /// The old ioData
        /// </summary>
        public StreamHelperSymbolSite OldPathIO { get; set; }

        /// <summary>
        /// The new ioData
        /// </summary>
        public StreamHelperSymbolSite NewPathIO { get; set; }
        #endregion
    }
}
