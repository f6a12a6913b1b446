/*
 * Builds an ordered list of every defined ParameterId in which each id follows the ids named by
 * its DependencyAttribute entries. Ids not dereferenced by channel are walked first, and each id
 * not yet listed is appended only after its dependencies. A chain holding the current recursion
 * path detects cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    class GroupTree : IEnumerable<ParameterId>
    {
        private readonly List<ParameterId> _itemTree = new List<ParameterId>( CategoryMax );
        /// <summary>
        /// The list's starting capacity is the number of enum values, so it can hold every id
        /// without growing.
        /// </summary>
        private static readonly int CategoryMax = Enum.GetValues( typeof( ParameterId ) ).Length;

        /// <summary>
        /// Maps each enum entry to the ids of its DependencyAttribute instances; null values are
        /// kept.
        /// </summary>
        private static readonly Dictionary<ParameterId, ParameterId[]> Map =
                AttributeHelpers.GetMultiFromEnumEntries<ParameterId, DependencyAttribute>( )
                                .ToDictionary( x => x.Key, x => x.Value?.Select( y => y.ParameterId ).ToArray( ) );

        // ReSharper disable once InconsistentNaming
        public static IEnumerable<ParameterId> GetSubscriptions( ParameterId id ) {
            // An id absent from Map makes the indexer throw KeyNotFoundException.
            IEnumerable<ParameterId> r = Map[id];
            return r ?? Enumerable.Empty<ParameterId>();
        }

        public GroupTree() {
            AddParameters( new List<ParameterId>( ) );
        }

        private void AddParameters( ICollection<ParameterId> chain ) {
            foreach( ParameterId id in
                ParameterIdHelpers.Defined
                .GroupBy( c => ParameterIdHelpers.IsDereferencedByChannel(c))
                .OrderBy(c => c.Key)
                .SelectMany(c => c.AsEnumerable() )
            ) {
                if( IsNotPresent( id ) ) {
                    AddParameter( id, chain );
                }
            }
        }

        private void AddParameter( ParameterId item, ICollection<ParameterId> chain ) {
            IEnumerable<ParameterId> subscriptions = GetSubscriptions( item );

            if( subscriptions != null ) {
                if( chain.Contains( item ) ) {
                    throw new ApplicationException( "Detected circular dependency in parameter IDs" );
                }

                // If A depends on B and B depends on C, the recursion appends C, then B, then A.
                chain.Add(item);
                foreach( ParameterId entry in subscriptions.Where( IsNotPresent ) ) {
                    AddParameter( entry, chain );
                }
                // Removing the id keeps only the current path in the chain, so two ids that share
                // a dependency are not reported as a cycle.
                chain.Remove(item);
            }

            _itemTree.Add( item );
        }

        public IEnumerator<ParameterId> GetEnumerator() {
            return _itemTree.GetEnumerator( );
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator( );
        }

        private bool IsNotPresent( ParameterId item ) {
            return !_itemTree.Contains( item );
        }
    }
}
