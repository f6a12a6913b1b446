using System;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents a collection of domains of type <see cref="InputrouterActivator"/> or
    /// <see cref="OutputrouterActivator"/> within an <see cref="InputrouterActivator"/> object.
    /// </summary>
    /// <typeparam name="TItem">The type of domain collection.</typeparam>
    public sealed class TreeNodeListServerLayout<TItem> where TItem : class, FormSetServerLayout
    {
        private readonly DomainsManager domainsManager;
        /// <summary>
        /// All binding state and locking live in this inner collection. The event raising below
        /// happens outside its lock.
        /// </summary>
        private readonly BitmapCollectionServerLayout<TItem> domains = new BitmapCollectionServerLayout<TItem>();

        /// <summary>
        /// These delegates are swapped lock-free by the custom event accessors below.
        /// </summary>
        private EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> registeredHandlers;
        private EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> unregisteredHandlers;

        /// <summary>
        /// Initializes a bound domain collection.
        /// </summary>
        /// <param name="domainsManager">The <see cref="DomainsManager"/> which hosts the collection</param>
        public TreeNodeListServerLayout(DomainsManager domainsManager)
        {
            this.domainsManager = domainsManager;
            // Subscribes for the lifetime of the manager, so when the manager unregisters a
            // domain, the bindings under that address are dropped here as well. That removal
            // raises no wrapperDisposed event.
            domainsManager.DomainUnregistered += OnDomainUnregistered;
        }

        /// <summary>
        /// Gets the <see cref="DomainsManager"/> which hosts the collection
        /// </summary>
        public DomainsManager PrintStub
        {
            get { return domainsManager; }
        }

        /// <summary>
        /// Gets the bound <typeparamref name="TItem"/> instances
        /// </summary>
        public TItem[] DisconnectAspect
        {
            get { return domains.DeployIcon; }
        }
        /// <summary>
        /// Registers a <see cref="Domain"/> instance bound to <typeparamref name="TItem"/> and
        /// notifies registration subscribers via the <see cref="activeManager"/> event.
        /// </summary>
        /// <param name="item">The <typeparamref name="TItem"/> instance bound.</param>
        /// <param name="domain">The <see cref="Domain"/> instance being registered.</param>
        public bool QuoteReference(TItem item, Domain domain)
        {
            // The inner add either throws or returns true, so in practice the false branch is
            // never taken.
            if (!domains.PrintStub(item, domain))
                return false;

            var binding = new OutlineStackServerLayout<TItem>(item, domain.Address);
            // Raised after the binding is stored, so handlers can already look it up. Handlers run
            // on the registering thread, outside the collection lock.
            Raise(registeredHandlers, new RegistrationEventArgs<OutlineStackServerLayout<TItem>>(binding));

            return true;
        }

        /// <summary>
        /// Removes an instance <typeparamref name="TItem"/> bound to a <see cref="Domain"/> instance and
        /// notifies unregistration subscribers via the <see cref="wrapperDisposed"/> event.
        /// </summary>
        /// <param name="item">The <typeparamref name="TItem"/> instance bound to the <see cref="Domain"/>.</param>
        public bool UncheckMethod(TItem item)
        {
            // The address must be read before removal, because afterwards the lookup would return
            // Address.FullyMasked. It goes into the unregistration event.
            Address address = domains.DisableWindow(item);
            if (!domains.DisconnectAspect(item))
                return false;

            var binding = new OutlineStackServerLayout<TItem>(item, address);
            Raise(unregisteredHandlers, new RegistrationEventArgs<OutlineStackServerLayout<TItem>>(binding));

            return true;
        }

        /// <summary>
        /// Tells whether an instance <typeparamref name="TItem"/> bound to a <see cref="Domain"/>
        /// instance is held within the collection.
        /// </summary>
        public bool GenerateDockingPane(TItem item)
        {
            return domains.UncheckMethod(item);
        }

        /// <summary>
        /// Returns the <see cref="Domain"/> instance bound to an <typeparamref name="TItem"/> instance.
        /// </summary>
        /// <param name="item">The <typeparamref name="TItem"/> instance to get the <see cref="Domain"/> instance for</param>
        public Domain DisableWindow(TItem item)
        {
            return domains.GenerateDockingPane(item);
        }

        /// <summary>
        /// Returns the <see cref="Address"/> of the <see cref="Domain"/> instance bound to an <typeparamref name="TItem"/> instance.
        /// </summary>
        /// <param name="item">The <typeparamref name="TItem"/> instance to get the <see cref="Address"/>  for</param>
        public Address ExitActivator(TItem item)
        {
            return domains.DisableWindow(item);
        }

        /// <summary>
        /// Returns the <typeparamref name="TItem"/> instance whose <see cref="Domain"/> instance
        /// bond matches an <see cref="Address"/> query object.
        /// </summary>
        /// <param name="address">Address query object</param>
        /// <param name="qualifier">Outputs a number qualifying the match.</param>
        /// <remarks>
        /// The <paramref name="qualifier"/> output value is 0 if an exact address match was
        /// found, and a value greater than 0 when the match comes from an address nesting relation.
        /// </remarks>
        public TItem SortReference(Address address, out int qualifier)
        {
            return domains.ExitActivator(address, out qualifier);
        }

        /// <summary>
        /// Notified when a <see cref="Domain"/>-bound <typeparamref name="TItem"/> instance is registered
        /// within the collection.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> activeManager
        {
            add
            {
                // Lock-free add: combine onto a snapshot and publish with CompareExchange,
                // retrying if another thread changed the field in between.
                EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> current = registeredHandlers;
                EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>>)
                        Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref registeredHandlers, combined, previous);
                } while (current != previous);
            }
            remove
            {
                // Lock-free remove using the same compare-and-retry loop. Removing a handler that
                // is not subscribed leaves the list unchanged.
                EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> current = registeredHandlers;
                EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>>)
                        Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref registeredHandlers, reduced, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Notified when a <see cref="Domain"/>-bound <typeparamref name="TItem"/> instance is deregistered
        /// from within the collection.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> wrapperDisposed
        {
            add
            {
                // Same lock-free combine-and-retry pattern as activeManager, applied to the
                // unregistration handlers.
                EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> current = unregisteredHandlers;
                EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>>)
                        Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref unregisteredHandlers, combined, previous);
                } while (current != previous);
            }
            remove
            {
                // Same lock-free remove-and-retry pattern as activeManager.
                EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> current = unregisteredHandlers;
                EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<RegistrationEventArgs<OutlineStackServerLayout<TItem>>>)
                        Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref unregisteredHandlers, reduced, previous);
                } while (current != previous);
            }
        }

        private void Raise<TEventArgs>(EventHandler<TEventArgs> handlers, TEventArgs args) where TEventArgs : EventArgs
        {
            // The delegate is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            EventHandler<TEventArgs> handler = handlers;
            if (handler != null)
                handler(this, args);
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> args)
        {
            // Removes every binding whose address equals or is nested by the unregistered address.
            domains.QuoteReference(args.Item);
        }
    }
}
