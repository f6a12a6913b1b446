using System;

using PRIRORA.UtilsLib;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    ///     Provides the means to make sure some code is only executed after certain dependencies are in place.
    /// </summary>
    public class Imports
    {
        /// <summary>
        ///     <see cref="Container" /> that will be passed to the callbacks during <see cref="StoreComponents" />
        /// </summary>
        private Container storedComponents;

        /// <summary>
        /// Callbacks awaiting the imported components
        /// </summary>
        private Callback callbacksToCall;

        /// <summary>
        /// The lock object
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Complete imports and dispatch their values to all registered callbacks
        /// </summary>
        /// <param name="components"></param>
        public void StoreComponents(Container components)
        {
            // Storing null would leave the imports incomplete and let StoreComponents run again,
            // so null is rejected first.
            PriroraAssert.Assert(components != null, "components is null");

            Callback callbacksToCallNow;

            // Only allow imports to be set once
            lock (_lock)
            {
                if (storedComponents != null)
                {
                    throw new InvalidOperationException("Components may only be set once");
                }

                storedComponents = components;
                // The pending callbacks are captured under the lock and invoked outside it, so a
                // callback may call back into this object without deadlocking.
                callbacksToCallNow = callbacksToCall;
            }


            // Call all callbacks
            try
            {
                // When one callback throws, the ones after it in the multicast list are not
                // invoked, yet the finally block still drops them.
                callbacksToCallNow?.Invoke(components);
            }
            finally // Make sure to remove dispatched callbacks even if they throw
            {
                lock (_lock)
                {
                    // A CallWhenReady racing this method now sees storedComponents set and runs
                    // its callback directly, so nothing added after the capture is lost by this
                    // reset.
                    callbacksToCall = null;
                }
            }
        }

        /// <summary>
        /// Calls the callback immediately if imports have already completed
        /// </summary>
        public bool Call(Callback callback)
        {
            Container imports;

            lock (_lock)
            {
                if (storedComponents == null)
                {
                    // Nothing is queued when imports are missing; the callback is simply not run
                    // and the caller learns it from the return value.
                    return false;
                }
                imports = storedComponents;
            }

            // The callback runs outside the lock on the caller's thread, and its exceptions reach
            // the caller.
            callback(imports);

            return true;
        }

        /// <summary>
        /// Calls the callback immediately if imports have already completed or calls the callback after completing the imports
        /// </summary>
        public Imports CallWhenReady(Callback callback)
        {
            PriroraAssert.Assert(callback != null, "callback is null");

            Container imports;

            lock (_lock)
            {
                if (storedComponents == null)
                {
                    // Queued callbacks run later on whichever thread calls StoreComponents.
                    callbacksToCall += callback;
                    return this;
                }

                imports = storedComponents;
            }

            callback(imports);

            return this;
        }

        /// <summary>
        /// Represents a callback receiving imported components.
        /// </summary>
        /// <param name="importedComponents">The imported components.</param>
        public delegate void Callback(Container importedComponents);
    }
}
