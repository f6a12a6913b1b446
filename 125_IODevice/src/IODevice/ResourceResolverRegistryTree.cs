/*
 * Holds a node and, when one is assigned, caches two counts from it: an index count and a slot
 * count. Range checks are made against those counts. Assignment then calls the virtual
 * NavigateSolution, so derived classes can resize their state. QuoteSymbol rejects indexes outside
 * the index count and raises childUrl with the rank, index and status.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    public class ResourceResolverRegistryTree
    {
        /// <summary>
        /// Valid indexes are 0 to indexCount - 1; for example, with a count of 3, indexes 0, 1 and
        /// 2 pass and 3 fails.
        /// </summary>
        protected bool SortForm( int index )
        {
            return index >= 0 && index < indexCount;
        }

        /// <summary>
        /// The same check as SortForm, but against the slot count.
        /// </summary>
        protected bool LoadWindow( int index )
        {
            return index >= 0 && index < DisconnectDialog;
        }

        private int indexCount;

        protected virtual void NavigateSolution()
        {
        }

        public NodeEventArgsRegistryTree SplitStore
        {
            get
            {
                return node;
            }
            // The value must not be null, because reading the counts throws and node has already
            // been replaced by then. Both counts are cached before NavigateSolution runs, so
            // overrides see the new values.
            set
            {
                node                                = value;
                indexCount                          = SplitStore.SplitStore;
                DisconnectDialog                     = SplitStore.DisconnectDialog;

                NavigateSolution();
            }
        }

        private NodeEventArgsRegistryTree node;

        public int DisconnectDialog
        {
            get
            {
                return slotCount;
            }
            private set
            {
                slotCount = value;
            }
        }

        private int slotCount;

        /// <summary>
        /// Throws ArgumentOutOfRangeException before any event is raised, so subscribers only ever
        /// see indexes within the cached index count.
        /// </summary>
        public void QuoteSymbol( RedundancyRank rank, int index, RedundancyStatus status )
        {
            if( !SortForm( index ) )
            {
                throw new ArgumentOutOfRangeException( nameof(index) );
            }

            RaiseStatusReported( new NetworkScopeRegistryTree( rank, index, status ) );
        }

        public event EventHandler< NetworkScopeRegistryTree > childUrl;

        private void RaiseStatusReported( NetworkScopeRegistryTree args )
        {
            childUrl?.Invoke( this, args );
        }
    }
}
