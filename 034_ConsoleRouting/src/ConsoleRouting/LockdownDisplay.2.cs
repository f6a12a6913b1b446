/*
 * Prints lockdown state as console tables. DisplayAll turns every address-to-token-set entry in
 * the shared LockdownRegistry into a DomainDisplayData row through CreateDisplayData.
 * DisplayAddress builds a single row, after checking that the address has a domain and is locked
 * down. Both paths end in the static Display, which lays out a domain column, an address column
 * and one check-mark column for each lockdown token found among the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    internal sealed class LockdownDisplay
    {
        #region Private Fields
        
        private readonly NetManager netManager;
        
        #endregion Private Fields

        #region Private Types 
        
        /// <summary>
        /// One table row: the address, its looked-up domain name and the set of tokens holding it
        /// in lockdown. The column selectors in Display read these.
        /// </summary>
        private sealed class DomainDisplayData
        {
            #region Public Constructors
            
            public DomainDisplayData()
            {
            }
            
            #endregion Public Constructors

            #region Private Fields
            
            private Address address;
            private DomainName domainName;
            private HashSet<RoutingLockdownToken> tokens;
            
            #endregion Private Fields

            #region Public Properties
            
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
            
            #endregion Public Properties
        }
        
        #endregion Private Types

        #region Constructors 
        
        internal LockdownDisplay(NetManager netManager)
        {
            this.netManager = netManager;
        }
        
        #endregion Constructors 

        #region Private Methods
        
        /// <summary>
        /// Takes any number of rows. A null array fails the assertion, and an empty one prints a
        /// message instead of an empty table.
        /// </summary>
        private static void Display(params DomainDisplayData[] domainDisplayDataElements)
        {
            PriroraAssert.Assert(domainDisplayDataElements != null, "domainDisplayDataElements != null");
            if (domainDisplayDataElements.Length == 0)
            {
                Console.WriteLine("No records to display.");
            }
            else
            {
                Console.WriteLine(string.Format("{0} records:", (object) domainDisplayDataElements.Length));
                IEnumerable<ColumnDefinition<DomainDisplayData>> fixedColumns = new ColumnDefinition<DomainDisplayData>[]
                {
                    new ColumnDefinition<DomainDisplayData>("domain", data => data.DomainName),
                    new ColumnDefinition<DomainDisplayData>("address", data => data.Address)
                };
                // Token columns come from the rows themselves: the union of all token sets, with
                // duplicates removed by the tokens' equality, gives one column per token, headed
                // by its DisplayName. For example, rows A {t1} and B {t1, t2} yield columns t1 and
                // t2, and A shows a check mark under t1 only. ToArray fixes the distinct tokens
                // before the column definitions capture them.
                IEnumerable<ColumnDefinition<DomainDisplayData>> tokenColumns = domainDisplayDataElements
                    .SelectMany(data => data.Tokens)
                    .Distinct()
                    .ToArray()
                    .Select(token => new ColumnDefinition<DomainDisplayData>(token.DisplayName, data => data.Tokens.Contains(token).ToCheckMarkString()));
                // The fixed columns are placed before the token columns, and the whole table is
                // written as one block after the record count.
                Console.WriteLine(new Tabulator<DomainDisplayData>(Enumerables.Flatten(new IEnumerable<ColumnDefinition<DomainDisplayData>>[] { fixedColumns, tokenColumns })
                    .ToArray())
                    .Tabulate(domainDisplayDataElements, false));
            }
        }
        
        #endregion Private Methods

        #region Public Methods
        
        /// <summary>
        /// Displays all addresses that are locked-down, as well as the tokens under whose lockdown
        /// they fall.
        /// </summary>
        public void DisplayAll()
        {
            // The registry's map is read once and each entry becomes a row, so the table lists
            // every address the registry currently reports with a token set.
            LockdownDisplay.Display(((IEnumerable<KeyValuePair<Address, HashSet<RoutingLockdownToken>>>) Singleton<LockdownRegistry>.Instance.AllTokensByAddress)
                .Select<KeyValuePair<Address, HashSet<RoutingLockdownToken>>, DomainDisplayData>(new Func<KeyValuePair<Address, HashSet<RoutingLockdownToken>>, DomainDisplayData>(this.CreateDisplayData))
                .ToArray<DomainDisplayData>());
        }
        /// <summary>
        /// Displays the tokens, if any, under whose lockdown the specified address falls.
        /// </summary>
        public void DisplayAddress(Address address)
        {
            DomainName e = this.netManager.Domains.Lookup(address);
            // An address with no domain is reported as an error and never reaches the registry
            // query.
            if (e == (DomainName) null)
            {
                Console.WriteLine(string.Format("Error: {0} does not resolve to a domain.", (object) address));
            }
            else
            {
                HashSet<RoutingLockdownToken> k = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);
                // A null token set is reported as not locked down. Any non-null set, even an empty
                // one, is shown as a one-row table with no token columns.
                if (k == null)
                {
                    Console.WriteLine(string.Format("{0} is not locked-down.", (object) e));
                }
                else
                {
                    DomainDisplayData[] elements = new DomainDisplayData[1] {new DomainDisplayData() {Address = address, DomainName = e, Tokens = k}};
                    LockdownDisplay.Display(elements);
                }
            }
        }
        
        #endregion Public Methods

        #region Private Methods 
        
        private LockdownDisplay.DomainDisplayData CreateDisplayData(KeyValuePair<Address, HashSet<RoutingLockdownToken>> entry)
        {
            // Builds a row from one registry entry and resolves the domain name through the same
            // NetManager lookup that DisplayAddress uses.
            return new LockdownDisplay.DomainDisplayData() {Address = entry.Key, DomainName = this.netManager.Domains.Lookup(entry.Key), Tokens = entry.Value};
        }
        
        #endregion Private Methods
    }
}
