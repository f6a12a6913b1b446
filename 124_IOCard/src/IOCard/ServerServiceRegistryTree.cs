/*
 * A base for typed items at an index on a card that each own a PaneContextRegistryTree block. The
 * constructor hands the parameter array to the block. AddTreeNodeAndTestStream wraps a value in a
 * ViewLoaderRegistryTree and passes it to the block's DeleteTeltanex. Dispose disposes the block
 * and drops it, after which adding becomes a no-op.
 */
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    public abstract class ServerServiceRegistryTree<TValue> : DriveOptionsRegistryTree
    {
        private PaneContextRegistryTree memoryBlock;
        private int indexOnCard;
        public abstract TValue FindPackage { get; }
        public abstract bool PublishResource( TValue value );
        protected ServerServiceRegistryTree( int index , PaneContextRegistryTree block , LineSiteRegistryTree[] parameters )
        {
            IndexOnCard = index;
            memoryBlock = block;
            // The block passed in must not be null, because it is used here without a check.
            memoryBlock.SortOutlineAndTestStream( parameters );
        }

        public int IndexOnCard
        {
            get
            {
                return indexOnCard;
            }
            set
            {
                indexOnCard = value;
            }
        }

        public PaneContextRegistryTree UpdateNetworkAndTestStream => memoryBlock;

        protected void AddTreeNodeAndTestStream( TValue value )
        {
            // After Dispose has cleared the block, the ?. skips the call and the value is
            // discarded.
            memoryBlock?.DeleteTeltanex( new ViewLoaderRegistryTree { Settings = value } );
        }

        protected override void Dispose( bool disposing )
        {
            try
            {
                if( disposing )
                {
                    var block = memoryBlock;
                    if( block != null )
                    {
                        // The block is disposed only when disposing is true. Setting it to null
                        // afterwards keeps a second Dispose from disposing it again.
                        block.Dispose();
                        memoryBlock = null;
                    }
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }
    }
}
