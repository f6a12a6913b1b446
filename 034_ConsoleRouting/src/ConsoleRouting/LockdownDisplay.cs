/*
 * Prints lockdown records to the console as a table, one row per address, with domain and address
 * columns plus one check-mark column per distinct token found across the rows shown. DisplayAll
 * builds rows from every entry of the registry's tokens-by-address map. DisplayAddress first
 * resolves the address to a domain, then fetches its active tokens, and prints a message instead
 * when either lookup yields null. Both paths end in Display.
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
  internal sealed class LockdownDisplay
  {
    private readonly NetManager netManager;

    internal LockdownDisplay(NetManager netManager) { this.netManager = netManager; }

    private static void Display(params DomainDisplayData[] domainDisplayDataElements)
    {
      PriroraAssert.Assert(domainDisplayDataElements != null, "domainDisplayDataElements != null");
      // An empty array prints a message rather than a header-only table.
      if(domainDisplayDataElements.Length == 0)
      {
        Console.WriteLine("No records to display.");
        return;
      }
      Console.WriteLine(string.Format("{0} records:", domainDisplayDataElements.Length));
      // Token columns come from the union of all rows' tokens in first-seen order. For example,
      // rows {t1,t2} and {t2} yield columns domain, address, t1, t2, and the second row shows a
      // check only under t2.
      Console.WriteLine(new Tabulator<DomainDisplayData>(Enumerables.Flatten(new IEnumerable<ColumnDefinition<DomainDisplayData>>[]{
          new ColumnDefinition<DomainDisplayData>[]{ new ColumnDefinition<DomainDisplayData>("domain", w => w.DomainName), new ColumnDefinition<DomainDisplayData>("address", w => w.Address) },
          domainDisplayDataElements.SelectMany(w => w.Tokens).Distinct().ToArray()
                    .Select(u => new ColumnDefinition<DomainDisplayData>(u.DisplayName, new TokenColumn { Token = u }.HasToken)) }).ToArray())
        .Tabulate(domainDisplayDataElements, false)); }

    private DomainDisplayData ToDisplayData(KeyValuePair<Address, HashSet<RoutingLockdownToken>> entry)
    {
      return new DomainDisplayData {
        Address = entry.Key,
        DomainName = this.netManager.Domains.Lookup(entry.Key),
        Tokens = entry.Value
      };
    }

    public void DisplayAll() { Display(Singleton<LockdownRegistry>.Instance.
      AllTokensByAddress.Select(ToDisplayData).ToArray()); }

    public void DisplayAddress(Address address)
    {
      DomainName desc = this.netManager.Domains.Lookup(address);
      if(desc == null)
      {
        Console.WriteLine(string.Format("Error: {0} does not resolve to a domain.", address));
        return;
      }
      HashSet<RoutingLockdownToken> tks = Singleton<LockdownRegistry>.Instance.GetActiveLockdownTokens(address);
      if(tks == null)
      {
        Console.WriteLine(string.Format("{0} is not locked-down.", desc));
        return;
      }
      Display(new DomainDisplayData { Address = address, DomainName = desc, Tokens = tks });
    }

    private sealed class DomainDisplayData
    {
      public Address Address { get; set; }
      public DomainName DomainName { get; set; }
      public HashSet<RoutingLockdownToken> Tokens { get; set; }
    }

    private sealed class TokenColumn
    {
      public RoutingLockdownToken Token;

      /// <summary>
      /// Each column gets its own instance holding one token, so the method reference passed as the
      /// cell selector tests membership of that token in the row's set.
      /// </summary>
      internal object HasToken(DomainDisplayData data)
      {
        return data.Tokens.Contains(this.Token).ToCheckMarkString();
      }
    }
  }
}
