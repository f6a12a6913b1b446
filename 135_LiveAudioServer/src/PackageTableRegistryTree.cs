/*
 * Holds one DockingPaneConverterRegistryTree taken from the condition tree's QuoteOptions and
 * connects it once to the console-control and plugin-control sub hosts. If none exists at
 * construction, it listens on childUrl until an event carries one, then unsubscribes. A lock
 * guards the field, and only the first non-null assignment has any effect.
 */
using SyncCard;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export ( typeof ( SymbolContextStubLoader ) ) ]
    internal sealed class PackageTableRegistryTree : SymbolContextStubLoader
    {
        #region Construction

        [ImportingConstructor]
        private PackageTableRegistryTree ( [Import] ResourceFactoryRegistryTree searchFactory )
        {
            _searchFactory = searchFactory;

            // _searchFactory must be assigned first, because assigning SortFileAndTestStream
            // passes it to the vendor.
            SortDomain ( );
        }

        #endregion

        #region Private Properties

        private static ConditionTreeRegistryTree _conditions
        {
            // Reads ConditionTreeRegistryTree.LoadControl on every access rather than caching it.
            get { return SyncCard.ConditionTreeRegistryTree.LoadControl; }
        }

        #endregion

        #region Private Methods

        private void SortDomain ( )
        {
            var vendor = _conditions.QuoteOptions.OfType<DockingPaneConverterRegistryTree> ( ).FirstOrDefault ( );
            if ( vendor == null )
            {
                // With no vendor available yet, MergeVendor takes over and sets it later.
                _conditions.childUrl += MergeVendor;
                return;
            }

            SortFileAndTestStream = vendor;
        }

        private void MergeVendor ( object sender , ConditionTreeRegistryTree.SolutionInvokerRegistryTree e )
        {
            if ( e.TestStream is DockingPaneConverterRegistryTree )
            {
                SortFileAndTestStream = ( DockingPaneConverterRegistryTree ) e.TestStream;
                // Unsubscribes after the first matching event, so later events are not examined.
                _conditions.childUrl -= MergeVendor;
            }
        }

        #endregion

        #region Vendor

        private readonly ResourceFactoryRegistryTree _searchFactory;
        private DockingPaneConverterRegistryTree _vendor;
        private readonly object _vendorLock = new object ( );
        public DockingPaneConverterRegistryTree SortFileAndTestStream
        {
            get
            {
                lock ( _vendorLock )
                {
                    return _vendor;
                }
            }

            private set
            {
                if ( value == null )
                {
                    // Rejects null before taking the lock.
                    throw new ArgumentNullException ( "value" , "Non-null " + typeof ( DockingPaneConverterRegistryTree ) + " expected" );
                }

                lock ( _vendorLock )
                {
                    // A second assignment, for example from the event after the constructor's
                    // lookup succeeded, is ignored, so the sub host setup runs only once.
                    if ( _vendor != null )
                    {
                        return;
                    }

                    _vendor = value;

                    // Both calls run inside the lock, so a reader waits until the vendor is fully
                    // connected.
                    _vendor.OpenActivatorAndTestStream ( _searchFactory , SubHostLookup.Instance.GetSubHost ( SubHostID.ConsoleControl ) );
                    _vendor.DetachActionAndTestStream ( _searchFactory , SubHostLookup.Instance.GetSubHost ( SubHostID.PluginControl ) );

                }
            }
        }

        #endregion
    }
}
