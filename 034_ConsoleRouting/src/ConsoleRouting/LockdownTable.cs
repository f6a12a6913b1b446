/*
 * Prints lockdown state as a table, either for every address in LockdownRegistry or for one
 * address. Each row pairs an address with its looked-up domain name and its set of lockdown
 * tokens. Display builds a domain column, an address column, and one column for each distinct
 * token seen in any row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	internal sealed class LockdownTable
	{
		/// <summary>
		/// Row object for the Tabulator; the column selectors in Display read its three properties.
		/// </summary>
		private sealed class DomainDisplayData
		{
			private Address address;

			private DomainName domainName;
			private HashSet<RoutingLockdownToken> tokens;

			public Address Address
			{
				get => address;
				set => address = value;
			}

			public DomainName DomainName
			{
				get => domainName;
				set => domainName = value;
			}

			public HashSet<RoutingLockdownToken> Tokens
			{
				get => tokens;
				set => tokens = value;
			}
		}

		private readonly NetManager netManager;

		internal LockdownTable(NetManager netManager)
		{
			this.netManager = netManager;
		}

		private static void Display(params DomainDisplayData[] domainDisplayDataElements)
		{
			PriroraAssert.Assert(domainDisplayDataElements != null, "domainDisplayDataElements != null");

			// An empty array, as DisplayAll passes when the registry has no entries, prints a
			// notice instead of an empty table.
			if (domainDisplayDataElements.Length == 0)
			{
				Console.WriteLine("No records to display.");
				return;
			}

			Console.WriteLine($"{domainDisplayDataElements.Length} records:");

			// The two fixed columns and the per-token columns are flattened into one array. For
			// example, with row A holding {X} and row B holding {X, Y}, the headers are domain,
			// address, X, Y, and A's Y cell shows ToCheckMarkString of false.
			var tabulator = new Tabulator<DomainDisplayData>(new[]
			                                                 {
				                                                 new[]
				                                                 {
					                                                 new ColumnDefinition<DomainDisplayData>("domain", (ColumnDefinition<DomainDisplayData>.SelectValue)(data => data.DomainName)),
					                                                 new ColumnDefinition<DomainDisplayData>("address", (ColumnDefinition<DomainDisplayData>.SelectValue)(data => data.Address))
				                                                 },
				                                                 from token in domainDisplayDataElements.SelectMany(data => data.Tokens).Distinct().ToArray()
				                                                 select new ColumnDefinition<DomainDisplayData>(token.DisplayName, (ColumnDefinition<DomainDisplayData>.SelectValue)(data => data.Tokens.Contains(token).ToCheckMarkString()))
			                                                 }.Flatten().ToArray());

			Console.WriteLine(tabulator.Tabulate(domainDisplayDataElements, false));
		}

		private DomainDisplayData CreateDisplayData(KeyValuePair<Address, HashSet<RoutingLockdownToken>> entry)
		{
			return new DomainDisplayData
			       {
				       Address = entry.Key,
				       DomainName = this.netManager.Domains.Lookup(entry.Key),
				       Tokens = entry.Value
			       };
		}

		public void DisplayAll()
		{
			// Every registry entry becomes one row, so the table has one record per locked-down
			// address.
			Display((from kvp in Singleton<LockdownRegistry>.Instance.AllTokensByAddress
			         select CreateDisplayData(kvp)).ToArray());
		}

		public void DisplayDomain(Address address)
		{
			var host = this.netManager.Domains.Lookup(address);
			// A null lookup means the address names no domain; the error is printed and the
			// registry is not queried.
			if (host == null)
			{
				Console.WriteLine($"Error: {address} does not resolve to a domain.");
				return;
			}

			var lockdownsAgainstAddress = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);
			// A null token set is reported as not locked-down; otherwise a one-row table shows a
			// column for each token on this address.
			if (lockdownsAgainstAddress == null)
			{
				Console.WriteLine($"{host} is not locked-down.");
			}
			else
			{
				Display(new DomainDisplayData
				        {
					        Address = address,
					        DomainName = host,
					        Tokens = lockdownsAgainstAddress
				        });
			}
		}
	}
}
