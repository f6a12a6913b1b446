/*
 * Receives the four callback operations from the offline setup service and re-raises each as an
 * ordinary .NET event on this object, so client code subscribes to events instead of implementing
 * the callback interface. Each Handle method forwards to a private On method, which copies the
 * matching backing delegate to a local, and invokes it if it is not null, wrapping the payload in
 * event args. Subscribing and unsubscribing go through lock-free compare-and-swap loops on the
 * same backing fields, because callbacks and subscriptions may run on different threads at once.
 */
using System;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Remote
{
    /// <summary>
    /// ConcurrencyMode.Multiple lets callbacks be dispatched without serializing them, so several
    /// handlers can run concurrently and subscribers must tolerate that.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class OfflineSetupServiceCallback
        : ServiceCallback<IOfflineSetupService>, IOfflineSetupServiceCallback
    {
        /// <summary>
        /// Backing delegates for the four events; null means no subscribers, and they change only
        /// through the Interlocked loops below.
        /// </summary>
        private EventHandler collectionUpdated;
        private EventHandler<OfflineDeviceValueEventArgs> newConfigurationPrepared;
        private EventHandler<IntValueEventArgs> configurationDeleted;
        private EventHandler<OfflineDeviceValueEventArgs> configurationUpdated;

        #region IOfflineSetupServiceCallback Members

        /// <summary>
        /// The Handle methods catch nothing, so an exception from any subscriber propagates out of
        /// the callback operation, and handlers later in the invocation list do not run.
        /// </summary>
        public void HandleCollectionUpdated()
        {
            OnCollectionUpdated();
        }

        public void HandleNewConfigurationPrepared(OfflineDevice device)
        {
            OnNewConfigurationPrepared(device);
        }

        public void HandleConfigurationDeleted(ushort configId)
        {
            OnConfigurationDeleted(configId);
        }

        public void HandleConfigurationUpdated(OfflineDevice device)
        {
            OnConfigurationUpdated(device);
        }

        #endregion

        public event EventHandler CollectionUpdated
        {
            add
            {
                // Takes a snapshot, builds the combined delegate from it, and publishes it only if
                // the field still holds that snapshot; if another thread changed the field
                // meanwhile, CompareExchange returns the newer value, which becomes the next
                // snapshot, and the loop retries.
                EventHandler temp = collectionUpdated, original;
                do
                {
                    original = temp;
                    // For the first subscriber the snapshot is null and Combine returns the added
                    // handler itself, so the field goes from null to that single handler.
                    var tempPlusValue = Delegate.Combine(original, value) as EventHandler;
                    temp = Interlocked.CompareExchange(ref collectionUpdated, tempPlusValue, original);
                }
                while ((object)temp != (object)original);
            }
            remove
            {
                // Mirrors add; when the last handler is removed Delegate.Remove yields null, which
                // the On methods treat as no subscribers, and removing a handler that is not
                // present leaves the list unchanged.
                EventHandler temp = collectionUpdated, original;
                do
                {
                    original = temp;
                    var tempMinusValue = Delegate.Remove(original, value) as EventHandler;
                    temp = Interlocked.CompareExchange(ref collectionUpdated, tempMinusValue, original);
                }
                while ((object)temp != (object)original);
            }
        }

        public event EventHandler<OfflineDeviceValueEventArgs> NewConfigurationPrepared
        {
            add
            {
                // Same compare-and-swap scheme as CollectionUpdated, applied to the
                // newConfigurationPrepared field.
                EventHandler<OfflineDeviceValueEventArgs> temp = newConfigurationPrepared, original;
                do
                {
                    original = temp;
                    var tempPlusValue = Delegate.Combine(original, value) as EventHandler<OfflineDeviceValueEventArgs>;
                    temp = Interlocked.CompareExchange(ref newConfigurationPrepared, tempPlusValue, original);
                }
                while ((object)temp != (object)original);
            }
            remove
            {
                EventHandler<OfflineDeviceValueEventArgs> temp = newConfigurationPrepared, original;
                do
                {
                    original = temp;
                    var tempMinusValue = Delegate.Remove(original, value) as EventHandler<OfflineDeviceValueEventArgs>;
                    temp = Interlocked.CompareExchange(ref newConfigurationPrepared, tempMinusValue, original);
                }
                while ((object)temp != (object)original);
            }
        }

        public event EventHandler<IntValueEventArgs> ConfigurationDeleted
        {
            add
            {
                // Same compare-and-swap scheme as CollectionUpdated, applied to the
                // configurationDeleted field.
                EventHandler<IntValueEventArgs> temp = configurationDeleted, original;
                do
                {
                    original = temp;
                    var tempPlusValue = Delegate.Combine(original, value) as EventHandler<IntValueEventArgs>;
                    temp = Interlocked.CompareExchange(ref configurationDeleted, tempPlusValue, original);
                }
                while ((object)temp != (object)original);
            }
            remove
            {
                EventHandler<IntValueEventArgs> temp = configurationDeleted, original;
                do
                {
                    original = temp;
                    var tempMinusValue = Delegate.Remove(original, value) as EventHandler<IntValueEventArgs>;
                    temp = Interlocked.CompareExchange(ref configurationDeleted, tempMinusValue, original);
                }
                while ((object)temp != (object)original);
            }
        }

        public event EventHandler<OfflineDeviceValueEventArgs> ConfigurationUpdated
        {
            add
            {
                // Same compare-and-swap scheme as CollectionUpdated, applied to the
                // configurationUpdated field.
                EventHandler<OfflineDeviceValueEventArgs> temp = configurationUpdated, original;
                do
                {
                    original = temp;
                    var tempPlusValue = Delegate.Combine(original, value) as EventHandler<OfflineDeviceValueEventArgs>;
                    temp = Interlocked.CompareExchange(ref configurationUpdated, tempPlusValue, original);
                }
                while ((object)temp != (object)original);
            }
            remove
            {
                EventHandler<OfflineDeviceValueEventArgs> temp = configurationUpdated, original;
                do
                {
                    original = temp;
                    var tempMinusValue = Delegate.Remove(original, value) as EventHandler<OfflineDeviceValueEventArgs>;
                    temp = Interlocked.CompareExchange(ref configurationUpdated, tempMinusValue, original);
                }
                while ((object)temp != (object)original);
            }
        }

        private void OnCollectionUpdated()
        {
            // Reading the field once into a local means a concurrent remove that sets the field to
            // null between the check and the call cannot cause a NullReferenceException; a handler
            // removed after this read may still receive this one call.
            var immediate = collectionUpdated;
            if (immediate != null)
            {
                immediate(this, EventArgs.Empty);
            }
        }

        private void OnNewConfigurationPrepared(OfflineDevice device)
        {
            var immediate = newConfigurationPrepared;
            if (immediate != null)
            {
                // One args object is created per callback, and every handler in the invocation
                // list receives that same instance.
                immediate(this, new OfflineDeviceValueEventArgs(device));
            }
        }

        private void OnConfigurationDeleted(ushort configId)
        {
            var immediate = configurationDeleted;
            if (immediate != null)
            {
                immediate(this, new IntValueEventArgs(configId));
            }
        }

        private void OnConfigurationUpdated(OfflineDevice device)
        {
            var immediate = configurationUpdated;
            if (immediate != null)
            {
                immediate(this, new OfflineDeviceValueEventArgs(device));
            }
        }
    }
}
