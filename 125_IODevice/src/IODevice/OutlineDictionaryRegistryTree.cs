/*
 * Keeps one boolean per slot of the attached store and writes changes back to it. The array is
 * recreated, all false, each time a store is assigned, through the NavigateSolution hook.
 * ResolveDockingPane sets the primary index of a looked-up pair and, when the store's SortForm is
 * set, its secondary index too. It then publishes the whole array, all under one lock.
 */
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
    public sealed class OutlineDictionaryRegistryTree : ResourceResolverRegistryTree
    {
        /// <summary>
        /// Runs after the base has cached the new slot count, so the array length matches
        /// DisconnectDialog. Any earlier states are discarded.
        /// </summary>
        protected override void NavigateSolution()
        {
            base.NavigateSolution();

            states = new bool[ DisconnectDialog ];
        }

        /// <summary>
        /// Returns false when no store is attached. An out-of-range index throws. If only the
        /// secondary index is out of range, the primary write has already happened but nothing is
        /// published; for example, with 4 slots and a pair (1, 5), states[1] is set and then the
        /// call throws.
        /// </summary>
        public bool ResolveDockingPane( int index, bool value )
        {
            lock( syncRoot )
            {
                if( SplitStore == null )
                {
                    return false;
                }

                var pair = SplitStore.LoadWindow( index );

                SetPrimary( value, pair );

                SetSecondary( value, pair );

                Publish();

                return true;
            }
        }

        private bool[] states;
        private void SetPrimary( bool value, TemplateContextRegistryTree indicesPair )
        {
            var index           = indicesPair.PrimaryIndex;

            if( !LoadWindow( index ) )
            {
                throw new System.ArgumentOutOfRangeException( nameof(indicesPair), "PrimaryIndex variable with value " + index + " is out of range." );
            }

            states[ index ] = value;
        }

        private void SetSecondary( bool value, TemplateContextRegistryTree indicesPair )
        {
            // Stores without SortForm set have no secondary, so only the primary index changes.
            if( !SplitStore.SortForm )
            {
                return;
            }

            var index           = indicesPair.SecondaryIndex;

            if( !LoadWindow( index ) )
            {
                throw new System.ArgumentOutOfRangeException( nameof(indicesPair), "SecondaryIndex variable with value " + index + " is out of range." );
            }

            states[ index ] = value;
        }

        private void Publish()
        {
            // Pushes the full array rather than just the changed entries, so the store always sees
            // every slot's state.
            SplitStore.ResolveDockingPane( states );
        }

        private readonly object syncRoot = new object();
    }
}
