using System;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Router;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Represents a routing conversion service.
   /// </summary>
   /// <typeparam name="TId">
   ///    The domain ID type.
   /// </typeparam>
   /// <remarks>
   ///    <para>Synchronizes access to the internal lookup table.</para>
   ///    <para>Supports multiple subscribers to <see cref="DomainRegistered" />.</para>
   ///    <para>Supports multiple subscribers to <see cref="DomainUnregistered" />.</para>
   /// </remarks>
   public sealed class ConversionService<TId> where TId : class, StreamSerializerAspectToken
   {
      /// <summary>
      /// These backing delegates are only changed by the lock-free add and remove accessors below.
      /// </summary>
      private EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> domainRegistered;
      private EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> domainUnregistered;
      /// <summary>
      /// The table does its own locking, so this class adds no lock around table calls.
      /// </summary>
      private readonly DomainTable<TId> table = new DomainTable<TId>();

      /// <summary>
      ///    Registers a new domain.
      /// </summary>
      /// <param name="id">
      ///    The domain's ID.
      /// </param>
      /// <param name="domain">
      ///    The domain.
      /// </param>
      /// <returns>
      ///    <see
      ///       langword="true" />
      ///    if the domain was registered; otherwise, <see langword="false" />.
      /// </returns>
      /// <exception cref="ArgumentException">
      ///    A domain with ID
      ///    <paramref
      ///       name="id" />
      ///    is already registered.
      /// </exception>
      public bool Register(TId id, Domain domain)
      {
         // The event is raised only after the table accepted the domain, and outside the table's
         // lock, so handlers may call back into this service.
         if (!table.Register(id, domain))
            return false;

         var info = new DatabaseListAspectToken<TId>(id, domain.Address);
         Raise(domainRegistered, new RegistrationEventArgs<DatabaseListAspectToken<TId>>(info));

         return true;
      }

      /// <summary>
      ///    Unregisters a domain.
      /// </summary>
      /// <param name="id">
      ///    The domain's ID.
      /// </param>
      /// <returns>
      ///    <see
      ///       langword="true" />
      ///    if the domain was unregistered; otherwise, <see langword="false" />.
      /// </returns>
      public bool Unregister(TId id)
      {
         // The address is read before removal because it cannot be looked up afterwards; if
         // another thread changes the table between these two calls, the event may carry a stale
         // or FullyMasked address.
         var address = table.GetAddress(id);
         if (!table.Unregister(id))
            return false;

         var info = new DatabaseListAspectToken<TId>(id, address);
         Raise(domainUnregistered, new RegistrationEventArgs<DatabaseListAspectToken<TId>>(info));

         return true;
      }

      /// <summary>
      ///    Checks if the conversion service contains a given domain's ID.
      /// </summary>
      /// <param name="id">
      ///    The domain's ID to look for.
      /// </param>
      /// <returns>
      ///    <see
      ///       langword="true" />
      ///    if the domain was found; otherwise, <see langword="false" />.
      /// </returns>
      public bool Contains(TId id) { return table.Contains(id); }

      /// <summary>
      ///    Returns a domain by its ID.
      /// </summary>
      /// <param name="id">
      ///    The domain's ID.
      /// </param>
      /// <returns>
      ///    The domain if it was found; otherwise, <see langword="null" />.
      /// </returns>
      public Domain GetDomain(TId id) { return table.GetDomain(id); }

      /// <summary>
      ///    Gets the unique address of the given domain.
      /// </summary>
      /// <param name="id">
      ///    The domain's ID to get its unique address.
      /// </param>
      /// <returns>
      ///    The unique address assigned to the domain if it was found; otherwise,
      ///    <see
      ///       cref="F:Address.FullyMasked" />
      ///    .
      /// </returns>
      public Address GetAddress(TId id) { return table.GetAddress(id); }

      /// <summary>
      ///    Gets a domain's ID and its local index by its unique address.
      /// </summary>
      /// <param name="address">
      ///    The unique address of the domain.
      /// </param>
      /// <param name="localIndex">
      ///    The local index of the domain, which can be <c>0</c> if the
      ///    <paramref
      ///       name="address" />
      ///    specifies a singular domain.
      /// </param>
      /// <returns>
      ///    The domain's ID if it was found; otherwise, the nesting domain's ID if
      ///    <paramref
      ///       name="address" />
      ///    specified a local domain; otherwise the
      ///    default value.
      /// </returns>
      public TId GetID(Address address, out int localIndex) { return table.GetID(address, out localIndex); }

      /// <summary>
      ///    Occurs when a domain has been registered.
      /// </summary>
      public event EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> DomainRegistered {
         add {
            // Compare-and-swap loop: retry until no other thread replaced the delegate between
            // reading and writing it, so concurrent subscriptions are not lost.
            EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> current = domainRegistered;
            EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> expected;
            do {
               expected = current;
               var combined = (EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>>) Delegate.Combine(expected, value);
               current = Interlocked.CompareExchange(ref domainRegistered, combined, expected);
            } while (current != expected);
         }

         // Same retry pattern as add; Delegate.Remove drops only the last matching occurrence of
         // the handler.
         remove {
            EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> current = domainRegistered;
            EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> expected;
            do {
               expected = current;
               var reduced = (EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>>) Delegate.Remove(expected, value);
               current = Interlocked.CompareExchange(ref domainRegistered, reduced, expected);
            } while (current != expected);
         }
      }

      /// <summary>
      ///    Occurs when a domain has been unregistered.
      /// </summary>
      public event EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> DomainUnregistered {
         add {
            EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> current = domainUnregistered;
            EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> expected;
            do {
               expected = current;
               var combined = (EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>>) Delegate.Combine(expected, value);
               current = Interlocked.CompareExchange(ref domainUnregistered, combined, expected);
            } while (current != expected);
         }

         remove {
            EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> current = domainUnregistered;
            EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>> expected;
            do {
               expected = current;
               var reduced = (EventHandler<RegistrationEventArgs<DatabaseListAspectToken<TId>>>) Delegate.Remove(expected, value);
               current = Interlocked.CompareExchange(ref domainUnregistered, reduced, expected);
            } while (current != expected);
         }
      }

      private void Raise<TArgs>(EventHandler<TArgs> handler, TArgs args) where TArgs : EventArgs {
         // Invokes the delegate as captured when the event field was passed in, so a concurrent
         // unsubscribe cannot make it null between the check and the call.
         var local = handler;
         if (local != null)
            local(this, args);
      }

      /// <summary>
      /// Removes every entry whose address equals or is nested in the unregistered address, without
      /// raising DomainUnregistered for them.
      /// </summary>
      private void OnNestingDomainUnregistered(object sender, RegistrationEventArgs<Address> e) { table.UnregisterNested(e.Item); }

      /// <summary>
      ///    Initializes a new instance of the <see cref="ConversionService{TId}" />.
      /// </summary>
      public ConversionService() {
         // Unhook nesting domains.
         EditImage.SortTemplate.Domains.DomainUnregistered += OnNestingDomainUnregistered;
      }
   }
}
