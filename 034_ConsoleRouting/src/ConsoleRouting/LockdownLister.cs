/*
 * Prints lockdown state as a console table. ListAll takes every address and token-set pair from
 * the shared LockdownRegistry, while ListDomain takes just one address, and both pass their rows
 * to Display. Display builds fixed domain and address columns, followed by one check-mark column
 * for each distinct token found across the rows shown, so the columns vary with the data.
 * DomainDisplayData is a plain holder that pairs an address, its looked-up domain name and its
 * token set for each row.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    /// <summary>Provider of lockdown listing functionality.</summary>
    internal sealed class LockdownLister
    {
        private readonly NetManager netManager;


        internal LockdownLister(NetManager netManager)
        {
            this.netManager = netManager;
        }


        /// <summary>
        /// Declared with params, so ListDomain passes a one-element array and ListAll may pass an
        /// empty one.
        /// </summary>
        private static void Display(params DomainDisplayData[] elements)
        {
            PriroraAssert.Assert(elements != null, "domainDisplayDataElements != null");
            // An empty registry prints this notice instead of a header with zero rows.
            if (elements.Length == 0)
            {
                System.Console.WriteLine("No records to display.");

                return;
            }

            System.Console.WriteLine(string.Format("{0} records:", elements.Length));
            // Flatten joins the two fixed columns with the token columns. SelectMany then Distinct
            // collapses repeated tokens, so two domains both holding DiagnosticLockdown share one
            // column. Each token column is headed by its DisplayName, and each cell shows whether
            // that row's set contains the token.
            System.Console.WriteLine(new Tabulator<DomainDisplayData>(
                                         Enumerables.Flatten(new IEnumerable<ColumnDefinition<DomainDisplayData>>[]
                                         {
                                             new[]
                                             {
                                                 new ColumnDefinition<DomainDisplayData>("domain",
                                                                                         data => data.DomainName),
                                                 new ColumnDefinition<DomainDisplayData>("address",
                                                                                         data => data.Address)
                                             },
                                             elements
                                                 .SelectMany(data => data.Tokens)
                                                 .Distinct()
                                                 .ToArray()
                                                 .Select(token => new ColumnDefinition<DomainDisplayData>(
                                                             token.DisplayName,
                                                             data => data.Tokens.Contains(token).ToCheckMarkString()))
                                         }).ToArray())
                                         .Tabulate(elements, false));
        }

        /// <summary>
        /// Builds one row from a registry entry by looking up the domain name for its address.
        /// Unlike ListDomain, it does not check for a null name.
        /// </summary>
        private DomainDisplayData CreateDisplayData(
            KeyValuePair<Address, HashSet<RoutingLockdownToken>> pair)
        {
            return new DomainDisplayData
                   {
                       Address = pair.Key, DomainName = netManager.Domains.Lookup(pair.Key), Tokens = pair.Value
                   };
        }


        public void ListAll()
        {
            DomainDisplayData[ ] displayData =
                (from pair in Singleton<LockdownRegistry>.Instance.AllTokensByAddress select CreateDisplayData(pair))
                    .ToArray();

            Display(displayData);
        }

        public void ListDomain(Address address)
        {
            DomainName domainName = netManager.Domains.Lookup(address);

            // A null lookup means the address names no domain, and it is reported before the
            // registry is consulted.
            if (domainName == null)
            {
                System.Console.WriteLine(string.Format("Error: {0} does not resolve to a domain.", address));

                return;
            }

            HashSet<RoutingLockdownToken> hashSet = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);

            // A null token set means nothing holds this address in lockdown, which is reported in
            // one line rather than as a table.
            if (hashSet == null)
            {
                System.Console.WriteLine(string.Format("{0} is not locked-down.", domainName));

                return;
            }

            Display(new[]
                    {
                        new DomainDisplayData {Address = address, DomainName = domainName, Tokens = hashSet}
                    });
        }


        /// <summary>
        /// Row holder for Display, exposing plain get/set properties read by the column selectors.
        /// </summary>
        private sealed class DomainDisplayData
        {
            private Address address;
            private DomainName domainName;
            private HashSet<RoutingLockdownToken> tokens;

            public DomainDisplayData()
            {
            }


            public Address Address
            {
                get { return address; }
                set { address = value; }
            }

            public DomainName DomainName
            {
                get { return domainName; }
                set { domainName = value; }
            }

            public HashSet<RoutingLockdownToken> Tokens
            {
                get { return tokens; }
                set { tokens = value; }
            }
        }
    }
}
