/*
 * Holds a fixed integer id and an optional selected value, and calls an overridable hook whenever
 * the selection actually changes.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;


namespace DspIO
{
    public abstract class SelectionSettings
    {
        /// <summary>
        /// ExtractTextFile returns this value when nothing is selected; QuoteStub tells it apart
        /// from an explicit selection of -1.
        /// </summary>
        public const int sessionCache = -1;

        private readonly int uriHandle;
        private int? pathCache;

        protected internal SelectionSettings(int queryID)
        {
            uriHandle = queryID;
        }

        public int ClearPlugin { get { return uriHandle; } }
        public bool QuoteStub { get { return pathCache.HasValue; } }
        public int ExtractTextFile { get { return pathCache.HasValue ? pathCache.Value : sessionCache; } }

        /// <summary>
        /// Re-selecting the current value returns false without calling the hook. Any other value,
        /// including the first, is stored and the hook runs.
        /// </summary>
        public bool SelectIcon(int queryID)
        {
            if (pathCache.HasValue)
            {
                if (pathCache.Value == queryID)
                {
                    return false;
                }
            }

            pathCache = queryID;
            SearchComponent();
            return true;
        }

        /// <summary>
        /// Returns false and skips the hook when nothing was selected.
        /// </summary>
        public bool ShowDatabase()
        {
            if (!pathCache.HasValue)
            {
                return false;
            }

            pathCache = null;
            SearchComponent();
            return true;
        }

        protected virtual void SearchComponent() { }
    }
}
