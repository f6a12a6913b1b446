/*
 * A shared MEF export that gathers ConnectionTreeRegistryTree factories and looks up handler types
 * by classification. The constructor adds every imported factory through QuoteOptions, so
 * duplicates are dropped. All reads and writes of the factory list happen under a monitor on that
 * list. InsertPane hands out a copy taken under the lock, so LoadControl and NavigateSolution can
 * enumerate while another thread adds a factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    [ Export ]
    [ PartCreationPolicy( CreationPolicy.Shared ) ]
    public class ControlFactoryRegistryTree
    {
        /// <summary>
        /// Each imported factory goes through QuoteOptions rather than straight into the list, so
        /// an import that yields the same instance twice is stored once. The list field's
        /// initializer has already run when this body executes.
        /// </summary>
        [ ImportingConstructor ]
        private ControlFactoryRegistryTree( [ ImportMany ] IEnumerable< ConnectionTreeRegistryTree > factories )
        {
            foreach( var child in factories )
            {
                QuoteOptions( child );
            }
        }

        public static readonly SeverityTraceSource urlList = new SeverityTraceSource( "IODevice.DeviceFactoryRegistry", true );

        /// <summary>
        /// ToArray copies the list while the lock is held, so the returned sequence is a fixed
        /// snapshot and never throws if QuoteOptions adds a factory during enumeration.
        /// </summary>
        public IEnumerable< ConnectionTreeRegistryTree > InsertPane
        {
            get
            {
                var lockTaken = false;

                try
                {
                    // The ref lockTaken form lets the finally block release the monitor only if it
                    // was really acquired.
                    Monitor.Enter( factories, ref lockTaken );

                    return factories.ToArray();
                }
                finally
                {
                    if( lockTaken )
                    {
                        Monitor.Exit( factories );
                    }
                }
            }
        }

        /// <summary>
        /// Flattens the classification keys of every registered factory in registration order; a
        /// classification supported by two factories appears twice.
        /// </summary>
        public Classification[] LoadControl
        {
            get
            {
                return
                    InsertPane.SelectMany
                    (
                        GetClassifications
                    ).ToArray();
            }
        }

        /// <summary>
        /// Returns false without changing anything when List.Contains finds an equal factory;
        /// otherwise adds it and returns true after the lock is released.
        /// </summary>
        public bool QuoteOptions( ConnectionTreeRegistryTree factory )
        {
            var lockTaken = false;

            try
            {
                Monitor.Enter( factories, ref lockTaken );

                if( factories.Contains( factory ) )
                {
                    return false;
                }

                factories.Add( factory );
            }
            finally
            {
                if( lockTaken )
                {
                    Monitor.Exit( factories );
                }
            }

            return true;
        }

        /// <summary>
        /// Factories are checked in registration order. Example: A has no entry for the
        /// classification and B maps it to T1, so the result is (B, T1). When no factory matches,
        /// FirstOrDefault yields null.
        /// </summary>
        public Tuple< ConnectionTreeRegistryTree, Type > NavigateSolution( Classification classification )
        {
            return InsertPane.Select
            (
                new ClassificationMatcher
                {
                    classification = classification
                }.Match
            ).Where
            (
                HasMatches
            ).Select
            (
                ToFirstMatch
            ).FirstOrDefault();
        }

        /// <summary>
        /// Holds the requested classification so that Match can be passed as a method group to
        /// Select.
        /// </summary>
        private sealed class ClassificationMatcher
        {
            public Classification classification;
            /// <summary>
            /// Pairs the candidate with the handler types of every entry whose key equals the
            /// classification; the array is empty when nothing matches.
            /// </summary>
            public DockingPaneStackRegistryTree< ConnectionTreeRegistryTree, Type[] > Match( ConnectionTreeRegistryTree candidate )
            {
                var factory         = candidate;
                var matched         = from pair in candidate.SupportedClassifications
                                      where IsMatch(pair)
                                      select GetHandlerType( pair );

                var matchArray      = matched.ToArray();

                return new DockingPaneStackRegistryTree< ConnectionTreeRegistryTree, Type[] >( factory, matchArray );
            }

            public bool IsMatch( KeyValuePair< Classification, Type > pair )
            {
                // Uses Classification.Equals, so matching follows that type's equality rather than
                // reference identity.
                return pair.Key.Equals( classification );
            }

            private static Type GetHandlerType( KeyValuePair< Classification, Type > pair )
            {
                return pair.Value;
            }
        }

        private static IEnumerable< Classification > GetClassifications( ConnectionTreeRegistryTree factory )
        {
            return factory.SupportedClassifications.Keys;
        }

        private static bool HasMatches( DockingPaneStackRegistryTree< ConnectionTreeRegistryTree, Type[] > candidate )
        {
            // Filtering on a non-empty array here is what keeps matches[0] in ToFirstMatch in
            // range.
            return candidate.matches.Length > 0;
        }

        private static Tuple< ConnectionTreeRegistryTree, Type > ToFirstMatch( DockingPaneStackRegistryTree< ConnectionTreeRegistryTree, Type[] > candidate )
        {
            return Tuple.Create( candidate.factory, candidate.matches[ 0 ] );
        }

        /// <summary>
        /// Guarded by a monitor on itself; nothing outside this class can reach it directly.
        /// </summary>
        private readonly List< ConnectionTreeRegistryTree > factories = new List< ConnectionTreeRegistryTree >();
    }
}
