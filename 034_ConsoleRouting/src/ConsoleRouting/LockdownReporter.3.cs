/*
 * Prints lockdown state from the registry as a console table. There is one row per locked-down
 * address. The columns are the domain name, the address and one check-mark column for each
 * distinct token found across the rows being printed. PrintAll turns every registry entry into a
 * record. Print reports a single address, or prints a message instead when the address has no
 * domain or no tokens.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
namespace ConsoleRouting
{
	[Export]
	internal sealed class LockdownReporter
	{
		[ImportingConstructor]
		private LockdownReporter(NetManager netManager, LockdownRegistry lockdownRegistry)
		{
			this.netManager = netManager;
			this.lockdownRegistry = lockdownRegistry;
		}

		/// <summary>
		/// Token columns come only from the given records. For example, rows A{T1} and B{T1,T2}
		/// give the columns domain, address, T1 and T2, and A's T2 cell shows that A does not have
		/// T2.
		/// </summary>
		private static void PrintRecords(params LockdownReporter.LockdownRecord[] records)
		{
			if (records.Length == 0)
			{
				Console.WriteLine("No records to display.");
				return;
			}
			Console.WriteLine("{0} records:", records.Length);
			Console.WriteLine(new Tabulator<LockdownReporter.LockdownRecord>(Enumerables.Flatten<ColumnDefinition<LockdownReporter.LockdownRecord>>(new IEnumerable<ColumnDefinition<LockdownReporter.LockdownRecord>>[]
			{
				new ColumnDefinition<LockdownReporter.LockdownRecord>[]
				{
					new ColumnDefinition<LockdownReporter.LockdownRecord>("domain", (LockdownReporter.LockdownRecord x) => x.DomainName),
					new ColumnDefinition<LockdownReporter.LockdownRecord>("address", (LockdownReporter.LockdownRecord x) => x.Address)
				},
				from token in records.SelectMany((LockdownReporter.LockdownRecord x) => x.Tokens).Distinct<RoutingLockdownToken>().ToArray<RoutingLockdownToken>()
				select new ColumnDefinition<LockdownReporter.LockdownRecord>(token.DisplayName, (LockdownReporter.LockdownRecord x) => x.Tokens.Contains(token).ToCheckMarkString())
			}).ToArray<ColumnDefinition<LockdownReporter.LockdownRecord>>()).Tabulate(records, false));
		}

		/// <summary>
		/// Pairs a registry entry with its looked-up domain name so the table can show both.
		/// </summary>
		private LockdownReporter.LockdownRecord CreateRecord(KeyValuePair<Address, HashSet<RoutingLockdownToken>> entry)
		{
			return new LockdownReporter.LockdownRecord
			{
				Address = entry.Key,
				DomainName = this.netManager.Domains.Lookup(entry.Key),
				Tokens = entry.Value
			};
		}

		/// <summary>
		/// With an empty registry the array is empty and PrintRecords prints "No records to
		/// display."
		/// </summary>
		public void PrintAll()
		{
			LockdownReporter.PrintRecords((from x in this.lockdownRegistry.AllTokensByAddress
			select this.CreateRecord(x)).ToArray<LockdownReporter.LockdownRecord>());
		}

		public void Print(Address address)
		{
			DomainName domainName = this.netManager.Domains.Lookup(address);
			if (domainName == null)
			{
				Console.WriteLine("Error: {0} does not resolve to a domain.", address);
				return;
			}
			// A null set is taken to mean not locked-down. A non-null set still prints a one-row
			// table, even when it holds no tokens and so gives no token columns.
			HashSet<RoutingLockdownToken> lockdownTokens = this.lockdownRegistry.GetLockdownTokens(address);
			if (lockdownTokens == null)
			{
				Console.WriteLine("{0} is not locked-down.", domainName);
				return;
			}
			LockdownReporter.PrintRecords(new LockdownReporter.LockdownRecord[]
			{
				new LockdownReporter.LockdownRecord
				{
					Address = address,
					DomainName = domainName,
					Tokens = lockdownTokens
				}
			});
		}

		private readonly NetManager netManager;

		private readonly LockdownRegistry lockdownRegistry;

		/// <summary>
		/// A plain row holder for the tabulator. Its three properties are read by the column
		/// selectors in PrintRecords.
		/// </summary>
		private sealed class LockdownRecord
		{
			public Address Address
			{
				get
				{
					return this.address;
				}
				set
				{
					this.address = value;
				}
			}

			public DomainName DomainName
			{
				get
				{
					return this.domainName;
				}
				set
				{
					this.domainName = value;
				}
			}

			public HashSet<RoutingLockdownToken> Tokens
			{
				get
				{
					return this.tokens;
				}
				set
				{
					this.tokens = value;
				}
			}

			private Address address;

			private DomainName domainName;

			private HashSet<RoutingLockdownToken> tokens;
		}
	}
}
