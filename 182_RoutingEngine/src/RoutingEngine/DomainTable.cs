using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Represents a lookup table mapping domains to their addresses and their IDs to their nodes.
   /// </summary>
   /// <typeparam name="T">
   ///    The domains' ID type.
   /// </typeparam>
   internal sealed class DomainTable<T> where T : class
   {
      /// <summary>
      /// One lock guards both dictionaries so they stay consistent with each other; NoRecursion
      /// means a method holding the lock must not call another locked method of this table.
      /// </summary>
      private readonly ReaderWriterLockSlim tableLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
      private readonly Dictionary<T, Domain> domainsByID = new Dictionary<T, Domain>();
      private readonly Dictionary<Address, T> idsByAddress = new Dictionary<Address, T>();

      /// <summary>
      ///    Registers a new domain at a given node.
      /// </summary>
      /// <param name="id">
      ///    The node the domain is added to.
      /// </param>
      /// <param name="domain">
      ///    The domain to add.
      /// </param>
      /// <returns>
      ///    <see
      ///       langword="true" />
      ///    if the domain could be successfully added; otherwise, <see langword="false" />.
      /// </returns>
      /// <exception cref="ArgumentException">
      ///    The
      ///    <paramref
      ///       name="id" />
      ///    is already registered, or the
      ///    <paramref
      ///       name="domain" />
      ///    isn't assigned a unique address.
      /// </exception>
      public bool Register(T id, Domain domain)
      {
         // Register never returns false as written: a duplicate ID or duplicate address throws
         // instead.
         tableLock.EnterWriteLock();
         try
         {
            // The ID is checked before either insert so a duplicate ID throws before the table
            // changes.
            if (domainsByID.ContainsKey(id))
               throw new ArgumentException("Key is already present in collection", "key");
            // A duplicate address is refused before either insert too, so the two maps always
            // change together.
            if (idsByAddress.ContainsKey(domain.Address))
               throw new ArgumentException("Address is already present in collection", "domain");

            domainsByID.Add(id, domain);
            idsByAddress.Add(domain.Address, id);

            return true;
         }
         finally
         {
            tableLock.ExitWriteLock();
         }
      }

      /// <summary>
      ///    Unregisters a given domain.
      /// </summary>
      /// <param name="id">
      ///    The ID of the domain to unregister.
      /// </param>
      /// <returns>
      ///    <see
      ///       langword="true" />
      ///    if the domain could be unregistered; otherwise, <see langword="false" />.
      /// </returns>
      public bool Unregister(T id)
      {
         tableLock.EnterWriteLock();
         try
         {
            Domain domain;
            if (!domainsByID.TryGetValue(id, out domain))
               return false;

            // Both maps are updated under the same write lock, so readers never see one without
            // the other.
            domainsByID.Remove(id);
            idsByAddress.Remove(domain.Address);
            
            return true;
         }
         finally
         {
            tableLock.ExitWriteLock();
         }
      }

      /// <summary>
      ///    Unregisters a given domain and all domains nested within it.
      /// </summary>
      /// <param name="address">
      ///    The address of the nesting domain.
      /// </param>
      public void UnregisterNested(Address address)
      {
         tableLock.EnterWriteLock();
         try
         {
            // ToArray materialises the matches before the loop; removing from idsByAddress while
            // enumerating it would throw InvalidOperationException.
            var matches = (from entry in idsByAddress where address.EqualsOrNests(entry.Key) select entry).ToArray();
            foreach (var entry in matches)
            {
               domainsByID.Remove(entry.Value);
               idsByAddress.Remove(entry.Key);
            }
         }
         finally
         {
            tableLock.ExitWriteLock();
         }
      }

      /// <summary>
      ///    Checks for a given domain in all nodes' domains.
      /// </summary>
      /// <param name="id">
      ///    The domain to check for.
      /// </param>
      /// <returns>
      ///    <see
      ///       langword="true" />
      ///    if the domain could be found; otherwise, <see langword="false" />.
      /// </returns>
      public bool Contains(T id)
      {
         tableLock.EnterReadLock();
         try
         {
            return domainsByID.ContainsKey(id);
         }
         finally
         {
            tableLock.ExitReadLock();
         }
      }

      /// <summary>
      ///    Gets the domain with a given ID.
      /// </summary>
      /// <param name="id">
      ///    The ID of the domain to return.
      /// </param>
      /// <returns>
      ///    The domain with the given ID if found; otherwise, <see langword="null" />.
      /// </returns>
      public Domain GetDomain(T id)
      {
         tableLock.EnterReadLock();
         try
         {
            Domain domain;
            return domainsByID.TryGetValue(id, out domain) ? domain : null;
         }
         finally
         {
            tableLock.ExitReadLock();
         }
      }

      /// <summary>
      /// Gets the unique address assigned to a registered domain.
      /// </summary>
      /// <param name="id">The ID of the domain to get the address of.</param>
      /// <returns>The unique address assigned to the domain, or <see cref="F:Address.FullyMasked" /> if it isn't registered.</returns>
      public Address GetAddress(T id)
      {
         tableLock.EnterReadLock();
         try
         {
            Domain domain;
            // An unknown ID yields Address.FullyMasked instead of null, so callers compare against
            // that value.
            return domainsByID.TryGetValue(id, out domain) ? domain.Address : Address.FullyMasked;
         }
         finally
         {
            tableLock.ExitReadLock();
         }
      }

      /// <summary>
      /// Gets the ID and the local index of a registered domain.
      /// </summary>
      /// <param name="address">The unique address of the domain.</param>
      /// <param name="localIndex">
      /// The local index of the domain, which can be <c>0</c> if the address specifies a singular domain.
      /// </param>
      /// <returns>
      /// The ID of the domain or the nesting domain if the given address specifies a local domain; or the default value otherwise.
      /// </returns>
      public T GetID(Address address, out int localIndex)
      {
         // localIndex is set before the lock so every path, including the early returns, assigns
         // it.
         localIndex = 0;
         tableLock.EnterReadLock();
         try
         {
            switch (address.QualifiedTo)
            {
               case DomainField.Singular:
                  T id;
                  return idsByAddress.TryGetValue(address, out id) ? id : default(T);

               case DomainField.Local:
                  // An exact match wins; the nesting domain is tried only when the local address
                  // itself is unregistered.
                  if (idsByAddress.TryGetValue(address, out id))
                     return id;

                  // Look for the nesting unit directly.
                  localIndex = address.Component - 1;
                  Address nester = address.CreateNester();
                  // Example: Component 3 gives localIndex 2, then the ID of the nester is
                  // returned. If the nester is also unknown, default is returned but localIndex
                  // keeps that computed value.
                  return idsByAddress.TryGetValue(nester, out id) ? id : default(T);

               default:
                  // Any other qualification resolves to no ID with localIndex 0.
                  localIndex = 0;
                  return default(T);
            }
         }
         finally
         {
            tableLock.ExitReadLock();
         }
      }
   }
}
