/*
 * Implements a console query that prints DSP crosspoint routes for one I/O Net domain. The
 * constructor registers the command and its options with a SymbolScope. ShowRoutes reads those
 * options, resolves the domain to an address and calls ShowSourceRoutes and/or ShowDestRoutes.
 * Each of those fetches the entries for the address and groups them by DSP object. It turns each
 * group into route text through GroupSourceRoutes or GroupDestRoutes and the Describe methods,
 * which read the crosspoint table, then prints one heading per group that has routes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;


namespace DspIO {
internal class DSPRouteQuery : FileEventArgs {

  /// <summary>
  /// Crosspoint table read by the Describe methods; it supplies the per-slot source and destination
  /// maps for each group key.
  /// </summary>
  readonly CommandQueueRegistryTree crosspoints;
  readonly DomainsManager domains;

  public DSPRouteQuery(CommandQueueRegistryTree crosspointTable, DspNetwork network, 
      SymbolScope scope) : base(network) {

      crosspoints     = crosspointTable;
    // Taken from the network; used both to resolve the command's domain argument and to name each
    // group in the printed headings.
    domains = network.Domains;

      // Registers the DSPRoutes command: a domain argument plus -s and -d switches, all handled by
      // ShowRoutes.
      scope.HideMethod(new TeltanexScope("DSPRoutes", 
        "Query DSP crosspoint routes",
       ShowRoutes,
       new SolutionLoader[] {
       new ComponentCollection(FileEventArgs.urlList,
        "I/O Net domain within which to display associated DSP I/O."),
       new SelectionConverter('s', FileEventArgs.cancelInitialized,
        "Show routes from DSP source(s)"),
       new SelectionConverter('d', FileEventArgs.parentVersion,
        "Show routes to DSP destination(s)") })); 

  }

    void ShowRoutes(IconDesigner args) {


      String domainName;
      // Without the domain argument the command returns having printed nothing.
      if (!args.QuoteOptions(FileEventArgs.urlList, out domainName))
          return;

      var address = domains.Resolve(new DomainName(domainName), default(RoutingAssignerArgs.IoStyle));

      // A fully masked address means the name did not resolve, so nothing is listed.
      if (address.IsFullyMasked) {
         Console.WriteLine("Error: could not resolve domain name \"{0}\".", domainName);
         return;
      }

      bool showSources = args.LoadControl(FileEventArgs.cancelInitialized);
      bool showDests = args.LoadControl(FileEventArgs.parentVersion);

    // Giving neither switch shows both lists; -s alone shows sources only (showSources true and
    // showDests false make the second test false); giving both also shows both. A blank line
    // follows each list.
    if (showSources || !showDests) { ShowSourceRoutes(address); Console.WriteLine(); }
    if (showDests || !showSources) { ShowDestRoutes(address); Console.WriteLine(); }

  }

   void ShowSourceRoutes(Address address) {

      var sources = ProcessNetwork  (address) .ToArray();
      if (sources.Length == 0) { 
         Console.WriteLine("No sources.");
         return;
      }

      // Entries that share a DSP object (by SortPathAndTestStream) form one group; groups whose
      // descriptions come out empty are then dropped, so "No routes" means entries exist but none
      // is routed.
      var groups = sources.GroupBy(x => x.DspObject.SortPathAndTestStream); 

      var listItems = groups.Select(GroupSourceRoutes)
          .Where(x => x.routes.Length > 0)
          .ToArray();

      if (listItems.Length == 0) {
         Console.WriteLine("No routes from any source.");
         return;
      }

      foreach (var sourceRoutes in listItems)
      {
          var domain = domains.Lookup(HideMethod.Sources.DisconnectDialog(sourceRoutes.source));

          string format = domain.ToString();

          Console.WriteLine("From " + format + ":");
          // Write, not WriteLine: each source description is built with AppendLine and already
          // ends in a newline.
          foreach (var item in sourceRoutes.routes)
              Console.Write(item);
      }
    }


    void ShowDestRoutes(Address address) {

      var dests = QuoteDisk         (address) .ToArray();
      if (dests.Length == 0) { 
         Console.WriteLine("No destinations.");
         return;
      }

      var groups = dests.GroupBy (x => x.DspObject.SortPathAndTestStream)
               .Select  (GroupDestRoutes)
              .Where(x => x.routes.Length > 0)
               .ToArray ();

      if (groups.Length == 0) {
         Console.WriteLine("No routes to any destination.");
         return;
      }

      foreach (var destRoutes in groups)
      {
          var domain = domains.Lookup(HideMethod.Dests.DisconnectDialog(destRoutes.dest));
          string format = domain.ToString();

          Console.WriteLine("To " + format + ":");
          // Each destination description is a single line with no newline, hence WriteLine here.
          foreach (var item in destRoutes.routes)
              Console.WriteLine(item);

      }
  }

    IEnumerable<String> DescribeDestRoutes(
      IGrouping<OutlineFactoryRegistryTree, ConfigDictionary<OutlineFactoryRegistryTree>> group) {

      // Slot-to-source map for this DSP object; null means the table holds nothing for it, and the
      // group yields no routes.
      var sourcesBySlot = crosspoints.QuoteDisk(group.Key);
      if (sourcesBySlot == null)
          return Enumerable.Empty<string>();

      Func<Int32, String> describeSlot = DescribeSlot;

      // Each member's CheckConditionAndTestStream is used as a slot number and described; slots
      // that DescribeSlot can't resolve come back as null.
      return Utils.ProcessEventArgsStubLoader.TestStream(
          group.Select(x => x.DspObject.CheckConditionAndTestStream)
            .Select(describeSlot))
        .ToArray();

    // Returns " slot <- source" (slot 3 gives " 3 <- " plus the source), or null when the slot
    // isn't in the map or its entry converts to null.
    string DescribeSlot(Int32 slot) {
      if (!sourcesBySlot.ContainsKey(slot)) return null;
      var source = ExtractBuilder.DetachBookmark(sourcesBySlot[slot]);
      if (source != null)
        return String.Format(" {0} <- {1}", slot, source);
      else
        return null;
    }

  }

    IEnumerable<String> DescribeSourceRoutes(
    IGrouping<MenuSerializerRegistryTree, ConfigDictionary<MenuSerializerRegistryTree>> 
        group) {

      // Same shape as the destination case, but each slot maps to a collection of destinations, so
      // one slot may give several lines.
      var destsBySlot = crosspoints.ProcessNetwork(group.Key);
      if (destsBySlot == null) return Enumerable.Empty<String>();

      Func<Int32, String> describeSlot = DescribeSlot;

      return Utils.ProcessEventArgsStubLoader.TestStream(
          group.Select(x => x.DspObject.CheckConditionAndTestStream)
            .Select(describeSlot))
        .ToArray();

      string DescribeSlot(Int32 slot) {
        if (!destsBySlot.ContainsKey(slot)) return null;
        // Destination entries are converted and gathered into an array; an empty array means the
        // slot is unrouted.
        var dests = Utils.ProcessEventArgsStubLoader.TestStream(
            destsBySlot[slot].Select(DisposeDirectory.DetachBookmark)).ToArray();
        if (dests.Length == 0)
          return null;
        var text = new StringBuilder();
        // Destinations are column-aligned by domain name; slot 2 with two destinations gives two
        // lines " 2 -> name (object)", joined by newlines into one string.
        foreach (var s in DomainNameAligner.Align(dests)) text.AppendLine(String.Format(" {0} -> {1}", slot, s));
        return text.ToString();
      }

    }


    MenuServiceRegistryTree<MenuSerializerRegistryTree, String[]> 
        GroupSourceRoutes(
   IGrouping<MenuSerializerRegistryTree, ConfigDictionary<MenuSerializerRegistryTree>> 
        group) {

    // ToArray materializes the descriptions once, so the Length filter in ShowSourceRoutes and the
    // later printing use the same text.
    return new MenuServiceRegistryTree<MenuSerializerRegistryTree, String[]>(
            group.Key, DescribeSourceRoutes(group).ToArray());
   }


    OptionsInvokerRegistryTree<
        OutlineFactoryRegistryTree, String[]> 
    GroupDestRoutes(
   IGrouping<OutlineFactoryRegistryTree, ConfigDictionary<OutlineFactoryRegistryTree>> 
        group) {

    // Same pairing for destinations: the group key plus its route descriptions as an array.
    return new OptionsInvokerRegistryTree<OutlineFactoryRegistryTree, String[]>(
            group.Key, DescribeDestRoutes(group).ToArray());
   }

    }
}
