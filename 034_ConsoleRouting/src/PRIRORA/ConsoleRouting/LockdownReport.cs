/*
 * Prints lockdown state as a table, either for every address in the shared LockdownRegistry or for
 * a single address. ShowAll and Show turn registry entries into DomainDisplayData rows. Each row
 * pairs an address with its looked-up domain name and its token set, and the rows go to Display.
 * Display builds a domain column, an address column and one check-mark column per distinct token
 * across all rows, then tabulates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting
{
    internal sealed class LockdownReport
    {
        private readonly NetManager _ev;

        internal LockdownReport(NetManager ev)
        {
            _ev = ev;
        }

        private static void Display(params DomainDisplayData[] displayData)
        {
            PriroraAssert.Assert(displayData != null, "domainDisplayDataElements != null");

            // Zero rows print a message instead of an empty table.
            if (displayData.Length == 0)
            {
                Console.WriteLine("No records to display.");
            }
            else
            {
                Console.WriteLine($"{displayData.Length} records:");

                // Token columns come from the distinct tokens of all rows, and each cell checks
                // only that row's own set. For example, rows holding {A} and {A, B} give the
                // columns domain, address, A and B, and the first row is unchecked under B.
                var columns = new[] {new ColumnDefinition<DomainDisplayData>("domain", domain => domain.DomainName), new ColumnDefinition<DomainDisplayData>("address", domain => domain.Address)}.Concat(
                                                                                                                   from token in displayData.SelectMany(d => d.Tokens).Distinct().ToArray()
                                                                                                                   select new ColumnDefinition<DomainDisplayData>(token.DisplayName, dd => dd.Tokens.Contains(token).ToCheckMarkString())).ToArray();

                Console.WriteLine(new Tabulator<DomainDisplayData>(columns).Tabulate(displayData, false));
            }
        }

        public void ShowAll()
        {
            // Rows follow the order in which AllTokensByAddress yields its entries.
            Display(Singleton<LockdownRegistry>.Instance.AllTokensByAddress.Select(ToDisplayData).ToArray());
        }

        private DomainDisplayData ToDisplayData(KeyValuePair<Address, HashSet<RoutingLockdownToken>> kvp)
        {
            return new DomainDisplayData {Address = kvp.Key, DomainName = _ev.Domains.Lookup(kvp.Key), Tokens = kvp.Value};
        }

        public void Show(Address address)
        {
            var domain = _ev.Domains.Lookup(address);

            // A null lookup is reported here rather than passed on to the table.
            if (domain == null)
            {
                Console.WriteLine($"Error: {address} does not resolve to a domain.");
            }
            else
            {
                var tokens = Singleton<LockdownRegistry>.Instance.GetActiveLockdownTokens(address);

                // A null set means no lockdown. A non-null set is shown as a one-row table, so an
                // empty set would print a row with only the domain and address columns.
                if (tokens == null)
                {
                    Console.WriteLine($"{domain} is not locked-down.");
                }
                else
                {
                    Display(new DomainDisplayData {Address = address, DomainName = domain, Tokens = tokens});
                }
            }
        }

        //---------------------------------------------------------<< nested types and related >>

        private sealed class DomainDisplayData
        {
            public Address                                       Address    {get; set;}
            public DomainName                                    DomainName {get; set;}
            public HashSet<RoutingLockdownToken> Tokens     {get; set;}
        }
    }
}
