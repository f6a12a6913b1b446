/*
 * Prints routing lockdown state as console tables built from the LockdownRegistry singleton.
 * PrintAll turns every registry entry into a display record and PrintDomain builds one record for
 * a single address; both pass their records to Print. Print writes a record count and a table with
 * one row per domain, with a column for each distinct token found in the records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    internal sealed class LockdownReporter
    {
        #region Attributes

        private readonly NetManager netManager;

        #endregion Attributes

        #region Constructors

        internal LockdownReporter(NetManager netManager)
        {
            this.netManager = netManager;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Each table has a domain column, an address column, and one column per distinct token
        /// across all the given records, headed by the token's DisplayName. Each token cell shows a
        /// check mark string for whether that row's token set contains the token. Example: if A
        /// holds {T1} and B holds {T1, T2}, the columns are domain, address, T1 and T2, and A's T2
        /// cell shows the unchecked string.
        /// </summary>
        private static void Print(params DomainDisplayData[] domainDisplayDataElements)
        {
            PriroraAssert.Assert(domainDisplayDataElements != null, $"{nameof(domainDisplayDataElements)} != null");

            // An empty array, such as an empty registry reaching PrintAll, prints "No records to
            // display." instead of a table.
            if (domainDisplayDataElements.Length == 0)
            {
                Console.WriteLine("No records to display.");
                return;
            }

            Console.WriteLine($"{domainDisplayDataElements.Length} records:");
            // Flatten combines the two fixed columns with the generated token columns into the
            // single column array that the Tabulator gets.
            Console.WriteLine(new Tabulator<DomainDisplayData>
                              (
                                  Enumerables.Flatten
                                      (
                                          new ColumnDefinition<DomainDisplayData>[]
                                          {
                                              new ColumnDefinition<DomainDisplayData>("domain", data => data.DomainName),
                                              new ColumnDefinition<DomainDisplayData>("address", data => data.Address)
                                          },
                                          domainDisplayDataElements.SelectMany(data => data.Tokens)
                                                   .Distinct().ToArray()
                                                   .Select
                                                   (
                                                       token => new ColumnDefinition<DomainDisplayData>
                                                                  (
                                                                      token.DisplayName,
                                                                      data =>
                                                                      {
                                                                          return data.Tokens.Contains(token).ToCheckMarkString();
                                                                      }
                                                                  )
                                                   )
                                      ).ToArray()).Tabulate(domainDisplayDataElements));
        }

        /// <summary>
        /// Maps one registry entry of address to token set into a display record, taking the name
        /// from the domain lookup; the token set is used as is and not copied.
        /// </summary>
        private DomainDisplayData ToDisplayData(KeyValuePair<Address, HashSet<RoutingLockdownToken>> entry)
        {
            return new DomainDisplayData
                   {
                       Address = entry.Key,
                       DomainName = netManager.Domains.Lookup(entry.Key),
                       Tokens = entry.Value
                   };
        }

        public void PrintAll()
        {
            // Every address the registry reports by AllTokensByAddress becomes one row.
            Print(Singleton<LockdownRegistry>.Instance.AllTokensByAddress.Select(ToDisplayData).ToArray());
        }

        public void PrintDomain(Address address)
        {
            var domainName = netManager.Domains.Lookup(address);
            // A null name means the address is not a known domain, so nothing is read from the
            // registry.
            if (domainName == null)
            {
                Console.WriteLine($"Error: {address} does not resolve to a domain.");
                return;
            }

            var lockdownTokens = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);
            // A null token set is reported as "not locked-down"; a non-null set goes to Print as a
            // single-row table.
            if (lockdownTokens == null)
            {
                Console.WriteLine($"{domainName} is not locked-down.");
                return;
            }

            Print(new DomainDisplayData
                          {
                              Address = address,
                              DomainName = domainName,
                              Tokens = lockdownTokens,
                          });
        }
        #endregion Methods

        #region Nested Types

        /// <summary>
        /// One table row: the address, its domain name and the lockdown tokens held against it.
        /// </summary>
        private sealed class DomainDisplayData
        {
            #region Properties

            public Address Address { get; set; }
            public DomainName DomainName { get; set; }
            public HashSet<RoutingLockdownToken> Tokens { get; set; }

            #endregion Properties
        }
        #endregion Nested Types
    }
}
