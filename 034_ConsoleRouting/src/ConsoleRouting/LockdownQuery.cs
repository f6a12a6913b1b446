/*
 * Reports lockdown state as console tables built from the LockdownRegistry singleton. PrintAll
 * turns every address-to-token-set entry into a display record, and PrintDomain builds one record
 * for a single address. PrintTable lays the records out with a domain column and an address
 * column, followed by one check-mark column per distinct token.
 */
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	/// <summary>
	/// Queries lockdown status.
	/// </summary>
	internal sealed class LockdownQuery
	{
		private readonly NetManager netManager;

		internal LockdownQuery(NetManager netManager)
		{
			this.netManager = netManager;
		}

		private sealed class DomainDisplayData
		{
			public Address Address { get; set; }

			public DomainName DomainName { get; set; }

			public System.Collections.Generic.HashSet<RoutingLockdownToken> Tokens { get; set; }
		}

		/// <summary>
		/// Example: if domain A holds tokens X and Y and domain B holds only Y, the columns are
		/// domain, address, X and Y; A is checked under both X and Y, and B only under Y.
		/// </summary>
		private static void PrintTable(params DomainDisplayData[] domainDisplayDataElements)
		{
			PriroraAssert.Assert(domainDisplayDataElements != null, "domainDisplayDataElements != null");

			// An empty registry passed in from PrintAll ends here with a message instead of an
			// empty table.
			if (domainDisplayDataElements.Length == 0)
			{
				System.Console.WriteLine("No records to display.");
				return;
			}

			/* Print number of records */
			System.Console.WriteLine(string.Format("{0} records:",
			domainDisplayDataElements.Length));

			/* Print table of elements */
			System.Console.WriteLine(new Tabulator<DomainDisplayData>(Enumerables.Flatten(
			new[] {
			new ColumnDefinition<DomainDisplayData>("domain", e => e.DomainName),
			new ColumnDefinition<DomainDisplayData>("address", e => e.Address) },
			domainDisplayDataElements.SelectMany(e => e.Tokens).Distinct().ToArray().Select(
			token => new ColumnDefinition<DomainDisplayData>(token.DisplayName, e =>
			{
				return e.Tokens.Contains(token).ToCheckMarkString();
			}))).ToArray()).Tabulate(domainDisplayDataElements, false));
		}

        /// <summary>
        /// Makes a display item from the given key-value pair.
        /// </summary>
        private DomainDisplayData ToDisplayData(System.Collections.Generic.KeyValuePair<Address,
        System.Collections.Generic.HashSet<RoutingLockdownToken>> entry)
        {
            return new DomainDisplayData()
            {
                Address = entry.Key,
                DomainName = netManager.Domains.Lookup(entry.Key),
                Tokens = entry.Value
            };
        }

		public void PrintAll()
		{
			PrintTable(Singleton<LockdownRegistry>.Instance.AllTokensByAddress.Select(ToDisplayData).ToArray());
		}

		/// <summary>
		/// Prints info for the given domain.
		/// </summary>
		public void PrintDomain(Address address)
		{
			var domainName = netManager.Domains.Lookup(address);
			// Checked before the registry so that an unknown address is reported as an error
			// rather than as not locked-down.
			if (domainName == null)
			{
				System.Console.WriteLine(string.Format("Error: {0} does not resolve to a domain.",
				address));
				return;
			}

			var tokens = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);
			// Null from the registry means the address holds no tokens; a non-null set is shown as
			// a one-row table.
			if (tokens == null)
			{
				System.Console.WriteLine(string.Format("{0} is not locked-down.",
				domainName));
				return;
			}

			PrintTable(new DomainDisplayData() { Address = address, DomainName = domainName,
			Tokens = tokens });
		}
	}
}
