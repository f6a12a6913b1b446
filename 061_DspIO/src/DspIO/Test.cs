/*
 * Implements a console command that lists DSP signal routes within an I/O net domain: from
 * sources, to destinations, or both. The handler resolves the domain name, then for each direction
 * gathers the domain's DSP objects, groups them by their routable object, asks the signal router
 * for that object's leg connections and turns each connected leg into text.
 * ResourceTreeGroupAttribute pads destination domain names to a shared width so the object
 * descriptions after them line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.DspIO;
using PRIRORA.UtilsLib;

namespace DspIO
{
internal class ViewDesignerGroupAttribute : ConditionDictionaryGroupAttribute
{
    /// <summary>
    /// Queried once per routable object for its leg-to-leg connections, in both directions.
    /// </summary>
    private readonly DspSignalRouter signalRouter;

    internal ViewDesignerGroupAttribute(DspIoRegistry registry, DspSignalRouter router)
        : base(registry)
    {
        this.signalRouter = router;
    }

    /// <summary>
    /// A new command object is built on every read; the handler is bound to this instance.
    /// </summary>
    public PRIRORA.CmdInterp.CmdBase OrderDialog
    {
        get
        {
            return new PRIRORA.CmdInterp.Cmd("SIGNALROUTES",
                "Queries DSP signal routes.", ShowRoutes,
                new PRIRORA.CmdInterp.MandatoryArgument(handlerCount, "I/O Net domain within which to display associated DSP signal routes."),
                new PRIRORA.CmdInterp.SwitchArgument('s', generatorList, "Show routes from DSP source(s)"),
                new PRIRORA.CmdInterp.SwitchArgument('d', propStoreLength, "Show routes to DSP destination(s)"));
        }
    }

    private void ShowRoutes(PRIRORA.CmdInterp.UserArgumentValues args)
    {
        string domainText;

        // If the domain argument is missing, the command prints nothing.
        if (!args.GetValueForArgument(handlerCount, out domainText))
        {
            return;
        }

        var domain = ShowActivator.Resolve(new PRIRORA.SolraLor.DomainName(domainText), PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.kEntireDomain);

        if (domain.IsFullyMasked)
        {
            Console.WriteLine(String.Format("Error: could not resolve domain name \"{0}\".", domainText));
            return;
        }

        var showSources = args.ArgumentIsPresent(generatorList);
        var showDests = args.ArgumentIsPresent(propStoreLength);

        // Neither switch shows both lists, and both switches also show both lists. With only -s,
        // showDests is false and showSources is true, so only this block runs.
        if (showSources || !showDests)
        {
            ShowSourceRoutes(domain);
            Console.WriteLine();
        }

        if (showDests || !showSources)
        {
            ShowDestRoutes(domain);
            Console.WriteLine();
        }
    }

    private void ShowSourceRoutes(PRIRORA.SolraLor.Address domain)
    {
        PRIRORA.UtilsLib.PriroraAssert.Assert(!domain.IsFullyMasked);

        var sources = ResolvePartition(domain).ToArray();

        if (sources.Length == 0)
        {
            Console.WriteLine("No sources.");
            return;
        }

        // Each DSP entry carries a routable object and one of its legs, so grouping collects all
        // legs of one object and queries the router once per object. Objects with no described
        // route are then dropped.
        var routedSources =
            (from sourceGroup in sources.GroupBy(source => source.DspObject.Routable)
            select BuildSourceRoutes(sourceGroup)).Where(entry => entry.routes.Length > 0).ToArray();

        if (routedSources.Length == 0)
        {
            Console.WriteLine("No routes from any source.");
            return;
        }

        foreach (var entry in routedSources)
        {
            var name = ShowActivator.Lookup(DspIoRegistry.Sources.GetAddress(entry.source)).ToString();

            Console.WriteLine("From " + name + ":");

            foreach (var route in entry.routes)
            {
                // Write rather than WriteLine, because each source route string already ends with
                // the line breaks added by AppendLine in GetSourceRoutes.
                Console.Write(route);
            }
        }
    }

    private void ShowDestRoutes(PRIRORA.SolraLor.Address domain)
    {
        PRIRORA.UtilsLib.PriroraAssert.Assert(!domain.IsFullyMasked);

        var dests = ShowAssembly(domain).ToArray();

        if (dests.Length == 0)
        {
            Console.WriteLine("No destinations.");
            return;
        }

        var routedDests =
            (from destGroup in dests.GroupBy(dest => dest.DspObject.Routable)
            select BuildDestRoutes(destGroup)).Where(entry => entry.routes.Length > 0).ToArray();

        if (routedDests.Length == 0)
        {
            Console.WriteLine("No routes to any destination.");
            return;
        }

        foreach (var entry in routedDests)
        {
            var name = ShowActivator.Lookup(DspIoRegistry.Dests.GetAddress(entry.dest)).ToString();

            Console.WriteLine("To " + name + ":");

            foreach (var route in entry.routes)
            {
                // Destination route strings carry no line break of their own, unlike source route
                // strings.
                Console.WriteLine(route);
            }
        }
    }

    private IEnumerable<string> GetDestRoutes(IGrouping<IDspDest, GroupLoaderGroupAttribute<IDspDest>> destGroup)
    {
        PRIRORA.UtilsLib.PriroraAssert.Assert(destGroup != null);

        // A null result means the router has no connections for this object, so the group yields
        // no routes.
        var sourceLegs = signalRouter.DisableGroup(destGroup.Key);

        if (sourceLegs == null)
        {
            return Enumerable.Empty<string>();
        }

        // Maps one destination leg to a route line, or null when the leg has no source or the
        // source cannot be named; the nulls are removed below.
        Func<int, string> describe = leg =>
            {
                if (!sourceLegs.ContainsKey(leg))
                {
                    return null;
                }

                var source = NamedSourceFactory.AttachConnection(sourceLegs[leg]);

                return source != null ? String.Format(" {0} <- {1}", leg, source) : null;
            };

        return
            (from dest in destGroup
            select describe(dest.DspObject.Leg)).WhereNotNull().ToArray();
    }

    private IEnumerable<string> GetSourceRoutes(IGrouping<IDspSource, GroupLoaderGroupAttribute<IDspSource>> sourceGroup)
    {
        PRIRORA.UtilsLib.PriroraAssert.Assert(sourceGroup != null);

        // The result maps each source leg to a collection of destination legs, so one source leg
        // can feed several destinations.
        var destLegSets = signalRouter.DeleteMemory(sourceGroup.Key);

        if (destLegSets == null)
        {
            return Enumerable.Empty<string>();
        }

        Func<int, string> describe = leg =>
            {
                if (!destLegSets.ContainsKey(leg))
                {
                    return null;
                }

                // Destinations that cannot be named are dropped; if none remain, the leg produces
                // no text at all.
                var dests = (
                    from destLeg in destLegSets[leg]
                    select NamedDestFactory.AttachConnection(destLeg)
                ).WhereNotNull().ToArray();

                if (dests.Length == 0)
                {
                    return null;
                }

                var text = new StringBuilder();

                // The destination names are padded to the longest among this leg's destinations,
                // so the descriptions after them form a column within each leg's block.
                foreach (var line in ResourceTreeGroupAttribute.ClearServer(dests))
                {
                    text.AppendLine(String.Format(" {0} -> {1}", leg, line));
                }

                return text.ToString();
            };

        return
            (from source in sourceGroup
            select describe(source.DspObject.Leg)).WhereNotNull().ToArray();
    }

    private TemplateSerializerGroupAttribute<IDspSource, string[]> BuildSourceRoutes(IGrouping<IDspSource, GroupLoaderGroupAttribute<IDspSource>> sourceGroup)
    {
        return new TemplateSerializerGroupAttribute<IDspSource, string[]>(sourceGroup.Key, GetSourceRoutes(sourceGroup).ToArray());
    }

    private TemplateGroupAttribute<IDspDest, string[]> BuildDestRoutes(IGrouping<IDspDest, GroupLoaderGroupAttribute<IDspDest>> destGroup)
    {
        return new TemplateGroupAttribute<IDspDest, string[]>(destGroup.Key, GetDestRoutes(destGroup).ToArray());
    }
}

internal class ResourceTreeGroupAttribute
{
    /// <summary>
    /// Minimum width, in characters, that a domain name is padded to before the object description.
    /// </summary>
    private ushort justification;

    public ResourceTreeGroupAttribute()
    {
    }

    public ushort Justification
    {
        get
        {
            return justification;
        }

        set
        {
            justification = value;
        }
    }

    public string ClearServer<TDspObject>(GroupLoaderGroupAttribute<TDspObject> item)
        where TDspObject : class, PRIRORA.RoutingEngine.IO.IRoutable
    {
        var name = item.DomainName.ToString();
        // For example, with Justification 4 and name "A1", padLength is 2 and the result is "A1"
        // plus two spaces, then " (" and the object. The subtraction is done as int, so a name
        // longer than the width gives a negative value and no padding.
        var padLength = Justification - name.Length;
        var padding = padLength > 0 ? new string(' ', padLength) : string.Empty;

        return String.Format("{0}{1} ({2})", name, padding, item.DspObject);
    }

    public static IEnumerable<string> ClearServer<TDspObject>(IList<GroupLoaderGroupAttribute<TDspObject>> items)
        where TDspObject : class, PRIRORA.RoutingEngine.IO.IRoutable
    {
        PRIRORA.UtilsLib.PriroraAssert.Assert(items != null);
        PRIRORA.UtilsLib.PriroraAssert.Assert(PRIRORA.UtilsLib.PriroraAssert.ForAll(items, item => item != null));

        // The width is the length of the longest name in this list, so names are aligned only
        // within one call, not across calls.
        var longest = PRIRORA.DspIO.Diagnostics.Helper.Longest(items.Select(item => item.DomainName.ToString()));
        var formatter = new ResourceTreeGroupAttribute() { Justification = (ushort)longest.Length };

        // Formatting is deferred: each string is built when the result is enumerated, all sharing
        // this one formatter.
        return items.Select(item => formatter.ClearServer(item));
    }
}
}
