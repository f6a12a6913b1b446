/*
 * Prints routing lockdown tokens as a table with one row per address. The table has domain and
 * address columns, then one check-mark column for each distinct token found across all rows,
 * headed by the token's display name. Rows come either from every entry of the shared
 * LockdownRegistry or from a single address, once that address is checked to resolve to a domain
 * and to have active tokens.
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
    /// <summary>
    /// Displays routing lock-down tokens by domain.
    /// </summary>
    sealed class DeviceTree
    {
        /// <summary>
        /// One table row, pairing an address and its domain name with that address's token set.
        /// </summary>
        sealed class ImageSettings
        {
            public Address Address { get; set; }
            public DomainName DomainName { get; set; }
            public HashSet<RoutingLockdownToken> Tokens { get; set; }
        }
        readonly NetManager mNetManager;

        internal DeviceTree(NetManager netManager)
        {
            this.mNetManager = netManager;
        }
        static void ReplacePage(params ImageSettings[] domainDisplayDataElements)
        {
            PriroraAssert.Assert(domainDisplayDataElements != null, "domainDisplayDataElements != null");
            // An empty registry gives zero rows, which prints a message instead of an empty table.
            if (domainDisplayDataElements.Length == 0)
            {
                Console.WriteLine("No records to display.");
                return;
            }
            Console.WriteLine("{0} records:", domainDisplayDataElements.Length);
            // Columns are the two fixed ones followed by the token columns. Distinct merges a
            // token held by several addresses into one column, and each cell is a check mark for
            // whether that row's set contains the token. For example, one address locked by tokens
            // A and B and a second locked only by B give four columns, with the second row checked
            // only under B.
            Console.WriteLine(new Tabulator<ImageSettings>(Enumerables.Flatten(new IEnumerable<ColumnDefinition<ImageSettings>>[]
            {
                new[]
                {
                    new ColumnDefinition<ImageSettings>("domain", it => it.DomainName),
                    new ColumnDefinition<ImageSettings>("address", it => it.Address)
                },
                domainDisplayDataElements.SelectMany(it => it.Tokens)
                                         .Distinct()
                                         .ToArray()
                                         .Select(token => new ColumnDefinition<ImageSettings>(
                                             token.DisplayName,
                                             it => it.Tokens.Contains(token).ToCheckMarkString()))
            }).ToArray()
            ).Tabulate(domainDisplayDataElements, false));
        }

        /// <summary>
        /// Maps one registry entry to a row, looking up the domain name for its address.
        /// </summary>
        ImageSettings ShowNetwork(KeyValuePair<Address, HashSet<RoutingLockdownToken>> mapEntry)
        {
            return new ImageSettings
                   {
                       Address = mapEntry.Key,
                       DomainName = mNetManager.Domains.Lookup(mapEntry.Key),
                       Tokens = mapEntry.Value
                   };
        }

        // Displays all lock-downs by address.
        public void AttachWindow()
        {
            ReplacePage(Singleton<LockdownRegistry>.Instance.AllTokensByAddress.Select(ShowNetwork).ToArray());
        }

        // Displays lock-down tokens for the given address.
        public void CopyBuilder(Address address)
        {
            var domain = mNetManager.Domains.Lookup(address);
            // A null lookup means the address names no domain, so the registry is not queried.
            if (domain == null)
            {
                Console.WriteLine(string.Format("Error: {0} does not resolve to a domain.", address));
                return;
            }
            var tokens = Singleton<LockdownRegistry>.Instance.GetActiveLockdownTokens(address);
            // A null token set is reported as not locked-down instead of being tabulated.
            if (tokens == null)
            {
                Console.WriteLine(string.Format("{0} is not locked-down.", domain));
                return;
            }
            ReplacePage(new ImageSettings { Address = address, DomainName=domain, Tokens = tokens });
        }
    }
}
