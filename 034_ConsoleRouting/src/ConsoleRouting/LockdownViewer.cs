/*
 * Prints routing lockdown state to the console as a table. ShowAll turns every address-to-tokens
 * entry in the LockdownRegistry into a record. Show builds a single record after checking that the
 * address names a domain and has active tokens. DisplayRecords prints a count line and then a
 * table with one row for each record and one check-mark column for each lockdown token.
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
	///   Displays the lock-downs of domains.
	/// </summary>
	internal sealed class LockdownViewer
	{
		#region Construction

		internal LockdownViewer (PRIRORA.SolraLor.NetManager netManager)
		{ this.netManager = netManager; }

		#endregion Construction

		#region Operations

		private static void DisplayRecords (
			params DomainRecord[] records
			)
		{
			// Ensure.
			PriroraAssert.Assert (records != null, "domainDisplayDataElements != null");
			// An empty registry ends here, so no table with only headings is printed.
			if (records.Length == 0)
			{
				Console.WriteLine ("No records to display.");
				return;
			}
			Console.WriteLine (
				string.Format (
					"{0} records:",
					records.Length
					)
				);
			// The columns are domain and address, followed by one column for each distinct token
			// found across all records. For example, with one record holding {A} and another
			// holding {A, B}, the columns are domain, address, A and B, and the first row has no
			// check under B.
			Console.WriteLine (
				new Tabulator <DomainRecord> (
					new ColumnDefinition <DomainRecord>[] {
						new ColumnDefinition <DomainRecord> (
							 "domain",
								 e => e.DomainName
							 ),
						new ColumnDefinition <DomainRecord> (
							 "address",
								 e => e.Address
							 )
					}.Concat (
						records.SelectMany (
							record => record.Tokens
							).Distinct ()
						.ToArray ().Select (
							token => new ColumnDefinition <DomainRecord> (
								 token.DisplayName,
									 record => record.Tokens.Contains (token).ToCheckMarkString ()
								 )
							)
						).ToArray ()).Tabulate (records, false)
				);
		}

		private DomainRecord CreateRecord (KeyValuePair <Address, HashSet <RoutingLockdownToken>> entry)
		{
			return new DomainRecord {
				       Address = entry.Key,
				       DomainName = this.netManager.Domains.Lookup (entry.Key),
				       Tokens = entry.Value
			       };
		}

		public void ShowAll ()
		{
			DisplayRecords (
				Singleton <LockdownRegistry>.Instance.AllTokensByAddress.Select (
					CreateRecord
					).ToArray ()
				);
		}

		public void Show (Address address)
		{
			PRIRORA.SolraLor.DomainName domainName =
				this.netManager.Domains.Lookup (address);
			// A null lookup means the address has no domain, so it is reported before the registry
			// is consulted.
			if (domainName == null)
			{
				Console.WriteLine (
					string.Format (
						"Error: {0} does not resolve to a domain.",
						address
						)
					);
				return;
			}
			HashSet <RoutingLockdownToken> tokens =
				Singleton <LockdownRegistry>.Instance.GetActiveLockdownTokens (address);
			// A null set means the registry holds nothing for the address. A non-null empty set is
			// still shown, as a row with no token columns.
			if (tokens == null)
			{
				Console.WriteLine (
					string.Format (
						"{0} is not locked-down.",
						domainName
						)
					);
				return;
			}
			DisplayRecords (
				new DomainRecord () {
					Address = address,
					DomainName = domainName,
					Tokens = tokens
				}
				);
		}

		#endregion Operations

		#region NestedClasses

		/// <summary>
		/// Holds one table row; Tokens is the registry's own set, not a copy made here.
		/// </summary>
		private sealed class DomainRecord
		{
			public DomainRecord () { }

			public Address Address {
				get;
				set;
			}

			public PRIRORA.SolraLor.DomainName DomainName {
				get;
				set;
			}

			public HashSet <RoutingLockdownToken> Tokens {
				get;
				set;
			}
		}

		#endregion NestedClasses

		#region Attributes

		private readonly PRIRORA.SolraLor.NetManager netManager;

		#endregion Attributes
	}
}
