/*
 * Extension helpers for simple digital IO setups. They build a dictionary that gives each key its
 * own single-bit Io, wrap Ios as Components, mark which keys are connected and project devices to
 * their settings.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.IODevice
{
    public static class ProcessDictionaryRegistryTree
    {
        /// <summary>
        /// True when the count is even, including an empty collection.
        /// </summary>
        public static bool DetachBookmark< T >( this ICollection< T > items )
        {
            return 0 == ( items.Count % 2 );
        }

        /// <summary>
        /// Each key's zero-based position becomes a one-based port whose invariant-culture text is
        /// also the Io id. For example, keys [a, b, c] map to ports 1, 2 and 3 with ids "1", "2"
        /// and "3". Duplicate keys make ToDictionary throw ArgumentException.
        /// </summary>
        public static Dictionary< T, Io > JoinAspect< T >
        (
            this IEnumerable< T > keys,
            Slot slot,
            IoStyle style
        )
        {
            var addressingSpacePairs = new IoBuilder< T >
            {
                slot  = slot,
                style = style
            };

            // Create takes the element and its index, so this uses the indexed Select overload.
            return keys.Select( addressingSpacePairs.Create ).ToDictionary( GetKey< T >, GetIo< T > );
        }

        public static IEnumerable< Component > UnregisterEditor( this IEnumerable< Io > ios )
        {
            return ios.Select
            (
                CreateComponent
            );
        }

        /// <summary>
        /// Marks each listed key connected and every other key in the dictionary disconnected. A
        /// listed key missing from the dictionary throws KeyNotFoundException, and an Io that is
        /// not a NetEntity makes the cast throw InvalidCastException.
        /// </summary>
        public static void InsertPane< T >( this Dictionary< T, Io > ios, IList< T > connectedKeys )
        {
            foreach( var key in connectedKeys )
            {
                ( (PRIRORA.SolraLor.NetEntity) ios[ key ] ).IsConnected = true;
            }

            foreach( var missingKey in ios.Keys.Except( connectedKeys ) )
            {
                ( (PRIRORA.SolraLor.NetEntity) ios[ missingKey ] ).IsConnected       = false;
            }
        }

        public static IEnumerable< DeviceSettings > LoadControl( this IEnumerable< ContextLayoutRegistryTree > devices )
        {
            return devices.Select
            (
                GetSettings
            );
        }

        private sealed class IoBuilder< T0 >
        {
            public Slot slot;
            public IoStyle style;

            /// <summary>
            /// position is the zero-based index supplied by Select.
            /// </summary>
            public System.Tuple< T0, Io > Create( T0 key, int position )
            {
                ushort port = (ushort)( position + 1 );
                string id = port.ToString( System.Globalization.CultureInfo.InvariantCulture );

                return System.Tuple.Create
                (
                    key,
                    new Io( slot, port, style, id, Signals.Digital, 1 )
                );
            }
        }

        private static T0 GetKey< T0 >( System.Tuple< T0, Io > pair )
        {
            return pair.Item1;
        }

        private static Io GetIo< T0 >( System.Tuple< T0, Io > pair )
        {
            return pair.Item2;
        }

        private static Component CreateComponent( Io io )
        {
            // Every Component gets the same fixed arguments; only the wrapped Io differs.
            return new Component( io, 1, "1", Signals.Digital, 1 );
        }

        private static DeviceSettings GetSettings( ContextLayoutRegistryTree device )
        {
            return device.Settings;
        }
    }
}
