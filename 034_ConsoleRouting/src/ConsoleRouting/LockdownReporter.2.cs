/*
 * Prints lockdown state as a console table with one row per address, showing the domain name, the
 * address and one column per distinct token found across the rows. ShowAll pulls every address
 * from the shared LockdownRegistry. ShowDomain checks a single address first and prints a plain
 * message instead of a table when the address has no domain or no tokens.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsoleRouting
{
	internal sealed class LockdownReporter
	{
		private readonly NetManager _netManager;

		internal LockdownReporter(NetManager netManager)
		{
			_netManager = netManager;
		}


		/// <summary>
		/// The params array lets ShowDomain pass a single row, and an empty array prints a notice
		/// rather than an empty table.
		/// </summary>
		private static void PrintRecords(params DomainDisplayData[] domainDisplayDataElements)
		{
			PriroraAssert.Assert(null != domainDisplayDataElements, "domainDisplayDataElements != null");

			if( 0 == domainDisplayDataElements.Length ) {
				Console.WriteLine("No records to display.");
				return;
			}

			Console.WriteLine($"{domainDisplayDataElements.Length} records:");

			// There are two fixed columns, followed by one column per distinct token in first-seen
			// order. For example, rows holding {A} and {A,B} give the columns domain, address, A
			// and B. Each token column renders whether that row's set contains the token, so the
			// first row reports A present and B absent.
			var columnDefinitions =
				new[]
				{
					new ColumnDefinition<DomainDisplayData>(
						"domain",
						(domainDisplayDataElement) => domainDisplayDataElement.DomainName),

					new ColumnDefinition<DomainDisplayData>(
						"address",
						(domainDisplayDataElement) => domainDisplayDataElement.Address)
				}
				.Concat(
					domainDisplayDataElements
						.SelectMany(domainDisplayDataElement =>
							domainDisplayDataElement.Tokens)
						.Distinct()
						.ToArray()
						.Select(token =>
							new ColumnDefinition<DomainDisplayData>(
								token.DisplayName,
								domainDisplayDataElement =>
									domainDisplayDataElement.Tokens.Contains(token).ToCheckMarkString())))
				.ToArray();

			var formatter = new Tabulator<DomainDisplayData>(columnDefinitions);

			Console.WriteLine(formatter.Tabulate(domainDisplayDataElements, false));
		}

		private DomainDisplayData ToDisplayData(KeyValuePair<Address, HashSet<RoutingLockdownToken>> kvp)
		{
			return new DomainDisplayData
			{
				Address = kvp.Key,
				DomainName = _netManager.Domains.Lookup(kvp.Key),
				Tokens = kvp.Value
			};
		}

		public void ShowAll()
		{
			PrintRecords(
				Singleton<LockdownRegistry>.Instance.AllTokensByAddress.Select(ToDisplayData)
					.ToArray());
		}

		public void ShowDomain(Address address)
		{
			DomainName domainName = _netManager.Domains.Lookup(address);
			if( null == domainName ) {
				Console.WriteLine($"Error: {address} does not resolve to a domain.");
				return;
			}
			// A null set from the registry is read as "not locked down" and is reported without a
			// table.
			var tokens = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);
			if( null == tokens ) {
				Console.WriteLine($"{domainName} is not locked-down.");
				return;
			}
			PrintRecords(
				new[]
				{
					new DomainDisplayData
					{
						Address = address,
						DomainName = domainName,
						Tokens = tokens
					}
				});
		}


		private sealed class DomainDisplayData
		{
			public Address Address { get; set; }
			public DomainName DomainName { get; set; }
			public HashSet<RoutingLockdownToken> Tokens { get;set; }
		}
	}
}
