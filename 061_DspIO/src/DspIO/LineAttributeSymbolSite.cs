/*
 * Implements a console command that lists the DSP signal routes for one I/O-Net domain, split into
 * routes leaving its sources and routes reaching its destinations. ShowSignalRoutes reads the
 * domain argument, resolves it to an Address and passes it to ShowSourceRoutes and/or
 * ShowDestRoutes. Each of those groups the domain's sites by their routable object and asks the
 * router for that object's legs through a GetRoutesFor overload. Groups with no routes are dropped
 * before printing. Every line is built in full before any header is written, so a group prints
 * either completely or not at all.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DspIO
{
  /// <summary>
  /// Queries for existing DSP signal routes via the DSP signal router.
  /// </summary>
  class LineAttributeSymbolSite
    : ViewLayoutSymbolSite
  {
    /// <summary>
    /// Supplies the leg-to-peer maps that the GetRoutesFor overloads use to describe routes.
    /// </summary>
    private readonly DspSignalRouter router;

    internal LineAttributeSymbolSite(DspIoRegistry registry, DspSignalRouter router)
      : base(registry)
    {
      this.router = router;
    }

    public CmdBase ProcessDrive
    {
      get
      {
        // A new Cmd is built on every read of the property, so callers do not share one instance.
        return new Cmd(
          "Signalroutes",
          "Queries DSP signal routes.",
          new CmdArgsDelegate(ShowSignalRoutes),
          new Argument[]
          {
            new MandatoryArgument(activeSession, "I/O Net domain within which to display associated DSP signal routes."),
            new SwitchArgument('s', parentLock, "Show routes from DSP source(s)"),
            new SwitchArgument('d', optionsCache, "Show routes to DSP destination(s)")
          });
      }
    }

    private void ShowSignalRoutes(UserArgumentValues args)
    {
      string domainName;
      // A missing domain argument ends the command without printing anything.
      if (!args.GetValueForArgument(ViewLayoutSymbolSite.activeSession, out domainName))
      {
        return;
      }

      Address domain = UncheckAssembly.Resolve(new DomainName(domainName), RoutingAssignerArgs.IoStyle.Unspecified/*ioHint*/);

      // A fully masked address means the name did not resolve, and the later asserts require a
      // resolved address.
      if (domain.IsFullyMasked)
      {
        Console.WriteLine("Error: could not resolve domain name \"{0}\".", domainName);

        return;
      }

      bool showSources = args.ArgumentIsPresent(parentLock);
      bool showDests = args.ArgumentIsPresent(optionsCache);

      // The two switches combine as follows: none gives both lists, -s alone gives sources only,
      // -d alone gives destinations only, and -s with -d gives both.
      if (showSources || !showDests)
      {
        this.ShowSourceRoutes(domain);
        Console.WriteLine();
      }

      if (showDests || !showSources)
      {
        // We display routes to those dests by default, of any sources, in addition to showing only routes to those
        // dests when either both -s and -d are specified, or when just -d is specified.
        this.ShowDestRoutes(domain);
        Console.WriteLine();
      }
    }

    private void ShowSourceRoutes(Address domain)
    {
      // Precondition: ShowSignalRoutes has already rejected unresolved domains.
      PriroraAssert.Assert(domain.IsFullyMasked == false);

      TeltanexStackSymbolSite<IDspSource>[] sources = IncreaseSolution(domain).ToArray();

      if (sources.Length == 0)
      {
        Console.WriteLine("No sources.");

        return;
      }

      // Several sites can share one routable source, so grouping yields one "From" block per
      // source that holds all of its legs.
      var routesBySource = sources
        .GroupBy(g => g.DspObject.Routable)
        .Select(MakeSourceRoutes)
        .Where(g => g.routes.Length != 0)
        .ToArray();

      if (routesBySource.Length == 0)
      {
        Console.WriteLine("No routes from any source.");

        return;
      }

      foreach (var sourceRoutes in routesBySource)
      {
        // The header name comes from the source's registry address and not from the sites in the
        // group.
        string sourceName = UncheckAssembly.Lookup(DspIoRegistry.Sources.GetAddress(sourceRoutes.source)).ToString();
        string header = String.Format("From {0}:", sourceName);

        Console.WriteLine(header);

        foreach (string route in sourceRoutes.routes)
        {
          Console.Write(route); // GetRoutesFor() returns *lines* of text; no need to use WriteLine().
        }
      }
    }

    // Produces console output to list the routes to each destination associated with I/O-Net domain 'domain'.
    private void ShowDestRoutes(Address domain)
    {
      PriroraAssert.Assert(domain.IsFullyMasked == false);

      TeltanexStackSymbolSite<IDspDest>[] dests = ConnectPane(domain).ToArray();

      if (dests.Length == 0)
      {
        Console.WriteLine("No destinations.");

        return;
      }

      var routesByDest = dests
        .GroupBy(g => g.DspObject.Routable)
        .Select(MakeDestRoutes)
        .Where(g => g.routes.Length != 0)
        .ToArray();

      if (routesByDest.Length == 0)
      {
        Console.WriteLine("No routes to any destination.");

        return;
      }

      foreach (var destRoutes in routesByDest)
      {
        string destName = UncheckAssembly.Lookup(DspIoRegistry.Dests.GetAddress(destRoutes.dest)).ToString();
        var header = String.Format("To {0}:", destName);

        Console.WriteLine(header);

        foreach (string route in destRoutes.routes)
        {
          Console.WriteLine(route); // GetRoutesFor() returns strings without line breaks here.
        }
      }
    }

    /// <summary>
    /// Builds one " leg &lt;- source" string per leg in the group that has a known source, so leg 3
    /// fed by S gives " 3 &lt;- S". There are no line breaks, which is why ShowDestRoutes uses
    /// WriteLine.
    /// </summary>
    private IEnumerable<string> GetRoutesFor(IGrouping<IDspDest, TeltanexStackSymbolSite<IDspDest>> group)
    {
      PriroraAssert.Assert(group != null);

      Dictionary<int, RoutableLeg<IDspSource>> sourcesByLeg = router.UnregisterXmlFile(group.Key);

      // A null map from the router means the destination has no routes and yields an empty list.
      if (sourcesByLeg == null)
      {
        return Enumerable.Empty<string>();
      }

      // Returns null for legs that are unrouted or whose source cannot be mapped to a site, so
      // WhereNotNull drops them.
      Func<int, string> describe = leg =>
      {
        if (sourcesByLeg.ContainsKey(leg) == false)
        {
          return null;
        }

        TeltanexStackSymbolSite<IDspSource> source = NamedSourceFactory.ChangeMemory(sourcesByLeg[leg]);

        return source == null ? null : String.Format(" {0} <- {1}", leg, source);
      };

      // ToArray runs the lookups now, while sourcesByLeg is still in scope.
      return group
        .Select(g => g.DspObject.Leg)
        .Select(describe)
        .WhereNotNull()
        .ToArray();
    }

    /// <summary>
    /// Builds one string per routed leg, and each string may hold several newline-terminated lines,
    /// one for each destination of that leg.
    /// </summary>
    private IEnumerable<string> GetRoutesFor(IGrouping<IDspSource, TeltanexStackSymbolSite<IDspSource>> group)
    {
      PriroraAssert.Assert(group != null);

      Dictionary<int, CloneableHashSet<RoutableLeg<IDspDest>>> destsByLeg = router.ReduceAction(group.Key);

      if (destsByLeg == null)
      {
        return Enumerable.Empty<string>();
      }

      Func<int, string> describe = leg =>
      {
        if (destsByLeg.ContainsKey(leg) == false)
        {
          return null;
        }

        // Destination legs that cannot be mapped to a site are skipped, and a leg left with none
        // is dropped like an unrouted one.
        TeltanexStackSymbolSite<IDspDest>[] dests = destsByLeg[leg]
          .Select(NamedDestFactory.ChangeMemory)
          .WhereNotNull()
          .ToArray();

        if (dests.Length == 0)
        {
          return null;
        }

        StringBuilder lines = new StringBuilder();
        // Names are padded together so that the descriptions in parentheses line up across all
        // destinations of this leg.
        IEnumerable<string> destNames = ServerSymbolSite.SaveStream(dests);

        foreach (string destName in destNames)
        {
          lines.AppendLine(String.Format(" {0} -> {1}", leg, destName));
        }

        return lines.ToString();
      };

      return group
        .Select(g => g.DspObject.Leg)
        .Select(describe)
        .WhereNotNull()
        .ToArray();
    }

    /// <summary>
    /// The routes are made into an array here so the Where filter in ShowSourceRoutes can test
    /// their Length.
    /// </summary>
    private StubAttributeSymbolSite<IDspSource, string[]> MakeSourceRoutes(IGrouping<IDspSource, TeltanexStackSymbolSite<IDspSource>> group)
    {
      return new StubAttributeSymbolSite<IDspSource, string[]>(group.Key, GetRoutesFor(group).ToArray());
    }

    private ConnectionTokenSymbolSite<IDspDest, string[]> MakeDestRoutes(IGrouping<IDspDest, TeltanexStackSymbolSite<IDspDest>> group)
    {
      return new ConnectionTokenSymbolSite<IDspDest, string[]>(group.Key, GetRoutesFor(group).ToArray());
    }
  }
}
