/*
 * Records the Environment.TickCount at which each item is registered. Reading Expired returns and
 * removes every item older than RegistrationTimeout. Register keeps the first time for an item
 * that is already present and returns false. All access to the dictionary happens under its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
    internal sealed class RegistrationTimeoutTracker<T>
    {
        private readonly Dictionary<T, int> _registrationTicks = new Dictionary<T, int>();

        public RegistrationTimeoutTracker()
        {
        }

        public TimeSpan RegistrationTimeout
        {
            get { return TimeSpan.FromMilliseconds( _registrationTimeoutMilliseconds ); }
            // Fractions of a millisecond are dropped, so 0.9 ms becomes 0. With a zero timeout, an
            // item expires as soon as the tick count moves past its registration time.
            set { _registrationTimeoutMilliseconds = (int) value.TotalMilliseconds; }
        }

        public T[] Expired
        {
            get
            {
                var now = Environment.TickCount;
                T[] expired;
                lock( _registrationTicks )
                {
                    // Subtracting ints stays correct when TickCount wraps: an item registered at
                    // int.MaxValue and checked at int.MinValue + 9 has an age of 10.
                    expired = _registrationTicks.Where( kvp => now - kvp.Value > _registrationTimeoutMilliseconds ).Select( kvp => kvp.Key ).ToArray();
                    foreach( var item in expired )
                        _registrationTicks.Remove( item );
                }

                return expired;
            }
        }

        private int _registrationTimeoutMilliseconds;

        public bool Register( T item )
        {
            lock( _registrationTicks )
            {
                if( _registrationTicks.ContainsKey( item ) )
                    return false;

                _registrationTicks[item] = Environment.TickCount;
                return true;
            }
        }

        public bool Unregister( T item )
        {
            lock( _registrationTicks )
                return _registrationTicks.Remove( item );
        }
    }
}
