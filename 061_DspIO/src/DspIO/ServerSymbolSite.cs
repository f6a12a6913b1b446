/*
 * Formats route endpoints as "name (object)" lines, padding each name with spaces to a shared
 * column width. The static SaveStream sets that width from the string Helper.Longest picks among
 * the items' names, then formats every item with one shared instance.
 */
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DspIO
{
  /// <summary>
  /// A human-readable list of routes appropriate for display in the console.  Calculates space alignments that
  /// "look good" on a console dump.
  /// </summary>
  class ServerSymbolSite
  {
    private ushort justification;

    public ServerSymbolSite()
    {
    }

    public ushort Justification
    {
      get { return justification; }
      set { justification = value; }
    }

    public string SaveStream<TDspObject>(TeltanexStackSymbolSite<TDspObject> item)
      where TDspObject : class, IRoutable
    {
      string name = item.DomainName.ToString();
      // For example, with Justification 8 and name "abc" the padding is 5 spaces, and a name at or
      // over the width gets none.
      int padding = (Justification - name.Length);
      string spaces = (padding > 0) ? new string(' ', padding) : String.Empty;

      return String.Format("{0}{1} ({2})", name, spaces, item.DspObject);
    }

    public static IEnumerable<string> SaveStream<TDspObject>(IList<TeltanexStackSymbolSite<TDspObject>> items)
      where TDspObject : class, IRoutable
    {
      PriroraAssert.Assert(items != null);
      PriroraAssert.Assert(PriroraAssert.ForAll(items, g => g != null));

      var longest = Helper.Longest(items.Select(g => g.DomainName.ToString()));
      // A length above 65535 would wrap in the ushort cast.
      var formatter = new ServerSymbolSite() { Justification = (ushort)longest.Length };

      // The result is lazy, so formatting happens only when the caller enumerates it.
      return items.Select(formatter.SaveStream<TDspObject>);
    }
  }
}
