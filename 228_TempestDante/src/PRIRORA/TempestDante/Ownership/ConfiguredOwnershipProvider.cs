using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Ownership
{
    /// <summary>
    /// Provides Dante ownership information taken from a single registered provider.
    /// </summary>
    public class ConfiguredOwnershipProvider : IProvidesConfiguredOwnership
    {
        /// <summary>
        /// The current provider.
        /// </summary>
        private IProvidesConfiguredOwnership m_provider;

        /// <summary>
        /// The OwnershipName changed event is raised when the <see cref="OwnershipName"/> property changes.
        /// </summary>
        private EventHandler m_ownershipNameChanged; 

        /// <summary>
        /// The IsOwnershipShared changed event is raised when the <see cref="IsOwnershipShared"/> property changes.
        /// </summary>
        private EventHandler m_isOwnershipSharedChanged;

        /// <summary>
        /// The IsActiveOwner changed event is raised when the <see cref="IsActiveOwner"/> property changes.
        /// </summary>
        private EventHandler m_isActiveOwnerChanged;

        #region Singleton

        /// <summary>
        /// Private constructor for singleton implementation.
        /// </summary>
        private ConfiguredOwnershipProvider()
        {
        }

        /// <summary>
        /// The SharedDanteInstanceId.
        /// </summary>
        public static readonly ulong SharedDanteInstanceId = 0;

        /// <summary>
        /// Lazy instance holder.
        /// </summary>
        private static readonly Lazy<ConfiguredOwnershipProvider> s_instance = new Lazy<ConfiguredOwnershipProvider>(() => new ConfiguredOwnershipProvider());

        /// <summary>
        /// Provides singleton instance.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "SingletonWithNoParameters template has a static constructor.")]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "SingletonWithNoParameters template pattern.")]
        public static ConfiguredOwnershipProvider Instance
        {
            // The instance is created on first access; Lazy's default mode makes that creation
            // thread-safe.
            get { return s_instance.Value; }
        }

        #endregion

        /// <summary>
        /// Adds the provider for the ownership information.
        /// </summary>
        /// <param name="provider">Provides the ownership information.</param>
        public void RegisterProvider(IProvidesConfiguredOwnership provider)
        {
            // A second registration trips the assert; in builds where the assert does not stop
            // execution, the new provider replaces the old one, whose event subscriptions stay
            // attached.
            PriroraAssert.Assert(m_provider == null, "Provider already set.");

            // A null provider leaves the current one in place and raises no events, so the
            // properties keep their defaults.
            if (provider == null)
            {
                return;
            }

            m_provider = provider; 

            // Subscribe to events from the registered provider.
            m_provider.OwnershipNameChanged += OnOwnershipNameChanged;
            // Subscribing before the initial events are raised means a change made by the provider
            // in between is still forwarded, at worst as a duplicate notification.
            m_provider.IsOwnershipSharedChanged += OnIsOwnershipSharedChanged;
            m_provider.IsActiveOwnerChanged += OnIsActiveOwnerChanged;

            // Raise the initial events.
            OnOwnershipNameChanged(this, EventArgs.Empty);
            OnIsOwnershipSharedChanged(this, EventArgs.Empty);
            OnIsActiveOwnerChanged(this, EventArgs.Empty);
        }
        #region IProvidesConfiguredOwnership implementation

        /// <summary>
        /// Indicates whether or not shared ownership is supported.
        /// </summary>
        public bool IsSharedOwnershipSupported 
        { 
            // With no provider registered, every flag reads false and OwnershipName reads null.
            get { return m_provider?.IsSharedOwnershipSupported ?? false; }
        }

        /// <summary>
        /// The OwnershipName that was set as the default Dante Owner name.
        /// </summary>
        public string OwnershipName
        {
            get { return m_provider?.OwnershipName; }
        }

        /// <summary>
        /// Indicates whether or not the Dante Owner is shared.
        /// </summary>
        public bool IsOwnershipShared
        {
            get { return m_provider?.IsOwnershipShared ?? false; }
        }

        /// <summary>
        /// Indicates whether or not the current client is the active owner.
        /// </summary>
        public bool IsActiveOwner
        {
            get { return m_provider?.IsActiveOwner ?? false; }
        }

        /// <summary>
        /// The OwnershipName changed event is raised when the <see cref="OwnershipName"/> property changes.
        /// </summary>
        public event EventHandler OwnershipNameChanged
        {
            add
            {
                EventHandler current, desired;
                // Lock-free add: the combined delegate is stored only if the field still holds the
                // value it was built from; otherwise another thread changed it and the loop
                // retries with the newer list.
                do
                {
                    current = m_ownershipNameChanged;
                    desired = (EventHandler)Delegate.Combine(current, value);
                } while (current != Interlocked.CompareExchange(ref m_ownershipNameChanged, desired, current));
            }
            remove
            {
                EventHandler current, desired;
                // Same retry loop for removal; removing a handler that was never added leaves the
                // list unchanged.
                do
                {
                    current = m_ownershipNameChanged;
                    desired = (EventHandler)Delegate.Remove(current, value);
                } while (current != Interlocked.CompareExchange(ref m_ownershipNameChanged, desired, current));
            }
        }

        /// <summary>
        /// Event handler for ownership name change.
        /// </summary>
        /// <param name="sender">The sender/source of the event.</param>
        /// <param name="args">The event arguments.</param>
        private void OnOwnershipNameChanged(object sender, EventArgs args)
        {
            // The null-conditional reads the field once, so a concurrent unsubscribe cannot null
            // it between the check and the call.
            m_ownershipNameChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// The IsOwnershipShared changed event is raised when the <see cref="IsOwnershipShared"/> property changes.
        /// </summary>
        public event EventHandler IsOwnershipSharedChanged
        {
            add
            {
                EventHandler current, desired;
                do
                {
                    current = m_isOwnershipSharedChanged;
                    desired = (EventHandler)Delegate.Combine(current, value);
                } while (current != Interlocked.CompareExchange(ref m_isOwnershipSharedChanged, desired, current));
            }
            remove
            {
                EventHandler current, desired;
                do
                {
                    current = m_isOwnershipSharedChanged;
                    desired = (EventHandler)Delegate.Remove(current, value);
                } while (current != Interlocked.CompareExchange(ref m_isOwnershipSharedChanged, desired, current));
            }
        }

        /// <summary>
        /// Event handler for ownership shared change.
        /// </summary>
        /// <param name="sender">The sender/source of the event.</param>
        /// <param name="args">The event arguments.</param>
        private void OnIsOwnershipSharedChanged(object sender, EventArgs args)
        {
            m_isOwnershipSharedChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// The IsActiveOwner changed event is raised when the <see cref="IsActiveOwner"/> property changes.
        /// </summary>
        public event EventHandler IsActiveOwnerChanged
        {
            add
            {
                EventHandler current, desired;
                do
                {
                    current = m_isActiveOwnerChanged;
                    desired = (EventHandler)Delegate.Combine(current, value);
                } while (current != Interlocked.CompareExchange(ref m_isActiveOwnerChanged, desired, current));
            }
            remove
            {
                EventHandler current, desired;
                do
                {
                    current = m_isActiveOwnerChanged;
                    desired = (EventHandler)Delegate.Remove(current, value);
                } while (current != Interlocked.CompareExchange(ref m_isActiveOwnerChanged, desired, current));
            }
        }

        /// <summary>
        /// Event handler for active owner changed.
        /// </summary>
        /// <param name="sender">The sender/source of the event.</param>
        /// <param name="args">The event arguments.</param>
        private void OnIsActiveOwnerChanged(object sender, EventArgs args)
        {
            m_isActiveOwnerChanged?.Invoke(sender, args);
        }

        #endregion

    }
}
