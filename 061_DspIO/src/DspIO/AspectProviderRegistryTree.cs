/*
 * Abstract DSP-side endpoint built on SelectionStream that exposes its current route number
 * through QuoteOptions and leaves NavigateSolution to derived types.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;

namespace DspIO
{
    /// <summary>
    /// Dsp exit.
    /// </summary>
    public abstract class AspectProviderRegistryTree : SelectionStream
    {
        protected AspectProviderRegistryTree(int urlList)
            : base(urlList)
        {
        }
        #region Routing

        /// <summary>
        /// Current route number of the DSP output.
        /// </summary>
        public abstract int QuoteOptions { get; protected internal set; }

        public abstract bool NavigateSolution();
        #endregion

        #region Overrides of SelectionStream
        public override string ToString()
        {
            var s = string.Format("CoreInput [UID: {0}] ", ResolveDockingPane);
            // When CheckMenuItem is false, only the identifier and a disconnected marker are
            // shown; otherwise the connection index and the route number follow.
            if (!CheckMenuItem)
                return s + "[DISCONNECTED]";
            return s + string.Format("[conn idx: {0}] [in route: {1}]", HideMethod, QuoteOptions);
        }
        #endregion
    }
}
