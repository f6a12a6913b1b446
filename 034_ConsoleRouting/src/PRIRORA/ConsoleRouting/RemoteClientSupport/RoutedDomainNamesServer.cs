/*
 * Publishes, for each configured source and destination route point, the display names of what
 * that point is currently routed to, through assigner functions keyed by named route point.
 * Construction builds one name function per point, plus optional channel-input functions for
 * destinations. Registering a DSP source or destination maps it to its point and hands it to a
 * refresher, whose callbacks into ProcessDspSourceRoutes or ProcessDspDestRoutes push the names.
 * The slave servers listed by the context act as per-component displays: slave i shows format
 * component i+1, while the server's own function shows the full labelled list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using Options;
using PRIRORA.Severity;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    /// <summary>
    /// Pairs a source-side and a destination-side name publisher that share one context.
    /// </summary>
    public class RoutedDomainNamesServer
    {
        /// <summary>
        /// Supplies function identifiers and the slave servers. The order of Slaves matters,
        /// because a slave's position selects the format component it shows.
        /// </summary>
        public interface IContext
        {
            /// <summary>
            /// Called once per route point while functions are built, with the point's name plus a
            /// suffix and the point's index.
            /// </summary>
            FunctionId BuildFunctionId(string functionName,
                                       int index);

            IEnumerable<RoutedDomainNamesServer> Slaves { get; }
        }

        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer",
                                    SourceLevels.Information);

        /// <summary>
        /// Appended to a route point's name to form its route-name function identifier. The next
        /// constant does the same for channel-input functions.
        /// </summary>
        public const string FunctionNameSuffix = " Route Names";
        public const string ChannelInputFunctionNameSuffix = " Route Channel Names";

        private readonly SourceRouteNames _sourceRouteNames;
        private readonly DestRouteNames _destRouteNames;

        /// <summary>
        /// channelInputDestRoutePoints may be null, in which case destinations get no channel-input
        /// functions.
        /// </summary>
        public RoutedDomainNamesServer(IContext context,
                                       IEnumerable<NamedRoutePoint> sourceRoutePoints,
                                       IEnumerable<NamedRoutePoint> destRoutePoints,
                                       IEnumerable<NamedRoutePoint> channelInputDestRoutePoints = null)
        {
            _sourceRouteNames = new SourceRouteNames(context, sourceRoutePoints);
            _destRouteNames = new DestRouteNames(context, destRoutePoints, channelInputDestRoutePoints);
        }

        private static Dictionary<NamedRoutePoint, DomainNamesAssignerFunction> BuildRouteNameFunctions(IContext context,
                IEnumerable<NamedRoutePoint> routePoints)
        {
            // ToDictionary throws if two route points are equal, so each point must appear only
            // once in the set passed in.
            return routePoints.ToDictionary(
                point => point,
                point
                    => new DomainNamesAssignerFunction(context.BuildFunctionId(point.Name +
                                                                               FunctionNameSuffix,
                                                                               point.Index)));
        }

        private static Dictionary<NamedRoutePoint, IoPhysicalDeviceNameAssignerFunction> BuildChannelInputFunctions(
            IContext context,
            IEnumerable<NamedRoutePoint> routePoints)
        {
            return routePoints.ToDictionary(
                point => point,
                point
                    => new IoPhysicalDeviceNameAssignerFunction(context.BuildFunctionId(point.Name +
                                                                                        ChannelInputFunctionNameSuffix
                                                                                        ,
                                                                                        point.Index)));
        }

        /// <summary>
        /// The source and index together must match a point given at construction, or registration
        /// throws.
        /// </summary>
        public void RegisterRoutingSource(IDspSource dspSource,
                                          int index = 0)
        {
            _sourceRouteNames.RegisterSource(dspSource,
                                             index);
        }

        public void RegisterRoutingDest(IDspDest dspDest,
                                        int index = 0)
        {
            _destRouteNames.RegisterDest(dspDest,
                                         index);
        }

        /// <summary>
        /// Receives route updates for registered sources and shows, for each source point, the
        /// destinations it feeds.
        /// </summary>
        private class SourceRouteNames : DspSourceRouteNamesRefresher.IHandler
        {
            private readonly IContext _context;

            private readonly Dictionary<NamedRoutePoint, DomainNamesAssignerFunction> _functions;
            private readonly DspSourceRouteNamesRefresher _refresher;

            // ReSharper disable InconsistentlySynchronizedField

            private readonly Dictionary<IDspSource, NamedRoutePoint> _routablePoints =
                new Dictionary<IDspSource, NamedRoutePoint>();

            // ReSharper restore InconsistentlySynchronizedField

            public SourceRouteNames(IContext context,
                                    IEnumerable<NamedRoutePoint> sourceRoutePoints)
            {
                _context = context;
                _functions = BuildRouteNameFunctions(_context,
                                                     sourceRoutePoints);
                // The refresher calls back ProcessDspSourceRoutes on this handler for the sources
                // registered with it.
                _refresher = new DspSourceRouteNamesRefresher(this);
            }

            public void RegisterSource(IDspSource dspSource,
                                       int index)
            {
                // The lock makes the validity check and the add one step against concurrent
                // registrations.
                lock (_routablePoints)
                {
                    NamedRoutePoint namedRoutePoint = NamedRoutePoint.BuildFromRoutable(dspSource,
                                                                                        index);
                    if (!_functions.ContainsKey(namedRoutePoint))
                    {
                        throw new ArgumentException("Invalid source and index",
                                                    "dspSource");
                    }
                    // Add throws if the same source is registered twice, even with a different
                    // index.
                    _routablePoints.Add(dspSource,
                                        namedRoutePoint);
                }
                // The source is handed to the refresher only after its mapping is stored, so the
                // mapping already exists if routes are reported right away.
                _refresher.RegisterRoutingSource(dspSource);
            }

            /// <summary>
            /// Returns null for a point this server was not built with, for example a slave that
            /// lacks the point.
            /// </summary>
            private DomainNamesAssignerFunction GetFunction(NamedRoutePoint routePoint)
            {
                DomainNamesAssignerFunction assigner;
                return !_functions.TryGetValue(routePoint,
                                                out assigner)
                           ? null
                           : assigner;
            }

            public void ProcessDspSourceRoutes(RoutesEventArgs<IDspSource> e)
            {
                IDspSource dspSource = e.Routable;
                if (dspSource == null) throw new ArgumentException("DSP source is null", "e");
                NamedRoutePoint routePoint;
                // Routes are accepted only for sources registered on this server; any other source
                // throws.
                if (!_routablePoints.TryGetValue(dspSource,
                                                  out routePoint))
                    throw new ArgumentException("Unknown source",
                                                "e");
                RoutedDomainNamesServer.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                                         "ReportRoutesFromSource {0}",
                                                         dspSource);
                // Slave servers in position order; each slave's function for this same route point
                // shows one format component.
                SourceRouteNames[] slaves = _context.Slaves.Select(slave => slave._sourceRouteNames).ToArray();
                // Clear the function of other domains
                slaves.Select(slave => slave.GetFunction(routePoint)).ClearNames();

                List<string> masterNames = new List<string>();
                // One name list per leg, keyed 0 to NumLegs()-1. For a two-leg source the keys are
                // 0 and 1.
                Dictionary<int, List<string>> slavesNames = Enumerable.Range(0,
                                                                             dspSource.NumLegs()).ToDictionary(
                                                                                 leg => leg,
                                                                                 (leg) => new List<string>());

                // Sorting by source component keeps names in component order. Routes from
                // components 2 and 1 are listed as 1, then 2.
                foreach (Route destinationRoute in e.Routes.OrderBy(route => route.Source.Address.Component))
                {
                    uint sourceFormat = destinationRoute.Source.Address.Component;
                    // Names come from the destination's physical domain. A null result still adds
                    // an entry, with an empty name.
                    var displayNames = DomainDisplayNameGenerator.BuildPhysicalDomainName(destinationRoute.Destination.Address,
                                                                              true);
                    string routeName = displayNames?.DisplayDomainName() ?? string.Empty;

                    // The full list gets a component label prefix only when the source has more
                    // than one leg.
                    masterNames.Add(dspSource.GetFormatLabelledRouteNameString((int) sourceFormat,
                                                                               routeName));
                    // Components are 1-based, so component 1 fills key 0 and goes to the first
                    // slave. A component outside 1..NumLegs() is left out of the slave lists but
                    // still appears in the full list.
                    int index = (int) sourceFormat - 1;
                    if (slavesNames.ContainsKey(index)) slavesNames[index].Add(routeName);
                }

                // Update the single component domains
                foreach (KeyValuePair<int, List<string>> slaveName in slavesNames)
                {
                    int index = slaveName.Key;
                    // A leg with no slave at its position has no display and is skipped. Slaves
                    // beyond the leg count keep the cleared state set above.
                    if (slaves.Length <= index) continue;
                    // A slave without this point returns null and is skipped. A leg with no routes
                    // sends an empty list.
                    DomainNamesAssignerFunction function = slaves[index].GetFunction(routePoint);
                    function
                        ?.SendToDisplays(new StringListValueEventArgs(slaveName.Value));
                }

                // Update the multi-component domain
                DomainNamesAssignerFunction multiFunction = GetFunction(routePoint);
                // The slave lists have already been sent, even when this server itself lacks the
                // point.
                if (multiFunction == null) return;
                multiFunction.SendToDisplays(new StringListValueEventArgs(masterNames));
            }
        }

        /// <summary>
        /// Works like the source side but for destinations, showing the sources each destination
        /// receives. When the channel-name option is set, it also sends full domain name sets
        /// through channel-input functions.
        /// </summary>
        private class DestRouteNames : DspDestRouteNamesRefresher.IHandler
        {
            private readonly IContext _context;

            private readonly Dictionary<NamedRoutePoint, DomainNamesAssignerFunction> _functions;
            /// <summary>
            /// Null when no channel-input points were given; lookups then yield null.
            /// </summary>
            private readonly Dictionary<NamedRoutePoint, IoPhysicalDeviceNameAssignerFunction> _channelInputFunctions;
            private readonly DspDestRouteNamesRefresher _refresher;

            // ReSharper disable InconsistentlySynchronizedField

            private readonly Dictionary<IDspDest, NamedRoutePoint> _routablePoints =
                new Dictionary<IDspDest, NamedRoutePoint>();

            // ReSharper restore InconsistentlySynchronizedField

            public DestRouteNames(IContext context,
                                  IEnumerable<NamedRoutePoint> destRoutePoints,
                                  IEnumerable<NamedRoutePoint> channelInputDestRoutePoints = null)
            {
                _context = context;
                _functions = BuildRouteNameFunctions(_context,
                                                     destRoutePoints);
                if (channelInputDestRoutePoints != null)
                {
                    _channelInputFunctions = RoutedDomainNamesServer.BuildChannelInputFunctions(_context,
                                                                                                channelInputDestRoutePoints);
                }
                _refresher = new DspDestRouteNamesRefresher(this);
            }

            public void RegisterDest(IDspDest dspDest,
                                     int index = 0)
            {
                lock (_routablePoints)
                {
                    NamedRoutePoint namedRoutePoint = NamedRoutePoint.BuildFromRoutable(dspDest,
                                                                                        index);
                    // Only the name-function points are checked, so a destination needs no
                    // channel-input point to register.
                    if (!_functions.ContainsKey(namedRoutePoint))
                    {
                        throw new ArgumentException("Invalid dest and index",
                                                    "dspDest");
                    }
                    _routablePoints.Add(dspDest,
                                        namedRoutePoint);
                }
                _refresher.RegisterRoutingDest(dspDest);
            }

            private DomainNamesAssignerFunction GetFunction(NamedRoutePoint routePoint)
            {
                DomainNamesAssignerFunction assigner;
                return !_functions.TryGetValue(routePoint,
                                                out assigner)
                           ? null
                           : assigner;
            }

            /// <summary>
            /// Returns null when the map is absent or lacks the point.
            /// </summary>
            private IoPhysicalDeviceNameAssignerFunction GetChannelInputFunction(NamedRoutePoint routePoint)
            {
                IoPhysicalDeviceNameAssignerFunction assigner = null;
                _channelInputFunctions?.TryGetValue(routePoint,
                                                    out assigner);
                return assigner;
            }

            public void ProcessDspDestRoutes(RoutesEventArgs<IDspDest> e)
            {
                IDspDest dspDest = e.Routable;
                if (dspDest == null) throw new ArgumentException("DSP dest is null", "e");
                NamedRoutePoint routePoint;
                if (!_routablePoints.TryGetValue(dspDest,
                                                  out routePoint))
                    throw new ArgumentException("Unknown dest",
                                                "e");
                RoutedDomainNamesServer.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                                         "ReportRoutesFromSource {0}",
                                                         dspDest);
                // Slave indexing matches the source side: slave i shows destination component i+1.
                DestRouteNames[] slaves = _context.Slaves.Select(slave => slave._destRouteNames).ToArray();

                // Clear the NamedRoutePoints functions first of all (these may not be targeted to all panes)
                slaves.Select(slave => slave.GetFunction(routePoint)).ClearNames();
                DestRouteNames[] channelInputSlaves = null;
                // Slave channel-input functions are cleared only when the option is set and the
                // point is Input or Split. Otherwise channelInputSlaves stays null and no slave
                // channel-input update happens below.
                if (Options.Options.HasChannelNameOptionSetting)
                {
                    if (routePoint.RoutingPoint == RoutingAssignerArgs.RoutingPoint.Input ||
                        routePoint.RoutingPoint == RoutingAssignerArgs.RoutingPoint.Split)
                    {
                        channelInputSlaves = _context.Slaves.Select(slave
                                                                         => slave._destRouteNames).ToArray();
                        // Clear the ChannelInputNamedRoutePoints functions (use only the destination route points not the split)
                        channelInputSlaves.Select(slave => slave.GetChannelInputFunction(routePoint))
                                          .ClearNames();
                    }
                }

                List<string> masterNames = new List<string>();
                // Holds one DomainDisplayNames per route, in the same component order as
                // masterNames.
                List<DomainDisplayNames> masterChannelInputAssignments = new List<DomainDisplayNames>();

                // Go through all the routes setting the NamedRoutePoint functions (and collecting the ChannelInput NamedRoutePoint Assignments if they should be included)
                foreach (Route destinationRoute in e.Routes.OrderBy(route => route.Destination.Address.Component)
                    )
                {
                    uint destinationFormat = destinationRoute.Destination.Address.Component;
                    // Here the name comes from the route's source address, the reverse of the
                    // source side.
                    var displayNames = DomainDisplayNameGenerator.BuildPhysicalDomainName(destinationRoute.Source.Address,
                                                                              true);
                    string routeName = displayNames?.DisplayDomainName() ?? string.Empty;

                    masterNames.Add(dspDest.GetFormatLabelledRouteNameString((int) destinationFormat,
                                                                             routeName));
                    DomainDisplayNames assignments = null;

                    // With the option set, an entry is built even when the physical names are null
                    // (a warning is traced), so the list keeps one entry per route.
                    if (Options.Options.HasChannelNameOptionSetting)
                    {
                        if (displayNames == null)
                        {
                            RoutedDomainNamesServer.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                                     $"BuildPhysicalDomainName returned null, physical domain for address {destinationRoute.Source.Address} could have been de-registered.");
                        }
                        assignments = new DomainDisplayNames(displayNames,
                                                             DomainDisplayNameGenerator.BuildLogicalDomainName(destinationRoute
                                                                                                    .Source.Address),
                                                             DomainDisplayNameGenerator.BuildInheritedLabelName(destinationRoute
                                                                                                    .Source.Address));
                        masterChannelInputAssignments.Add(assignments);
                    }

                    // Find the appropriate source NamedRoutePoint for this destination in this control surface
                    int index = (int) destinationFormat - 1;
                    // Each route sends its own single-name list to the slave for its component, so
                    // two routes on one component cause two sends to the same function, the later
                    // after the earlier. Component 0 gives index -1 and is skipped.
                    if (index >= 0 && slaves.Length > index)
                    {
                        DomainNamesAssignerFunction function
                            = slaves[index].GetFunction(routePoint);
                        function?.SendToDisplays(new StringListValueEventArgs(new List<string> {routeName}));

                        // ReSharper disable once InvertIf
                        if (Options.Options.HasChannelNameOptionSetting)
                        {
                            // channelInputSlaves is null unless the point is Input or Split, so
                            // other points send nothing here.
                            IoPhysicalDeviceNameAssignerFunction channelInputFunction =
                                channelInputSlaves?[index].GetChannelInputFunction(routePoint);
                            channelInputFunction?.SendToDisplays(new DomainNamesValueEventArgs(new List<DomainDisplayNames> { assignments }));
                        }
                    }
                }
                // Update the multi-component domain
                DomainNamesAssignerFunction multiFunction = GetFunction(routePoint);
                // The full list holds every route, with component labels when the destination has
                // several legs.
                multiFunction?.SendToDisplays(new StringListValueEventArgs(masterNames));

                // ReSharper disable once InvertIf
                if (Options.Options.HasChannelNameOptionSetting)
                {
                    // Sends every collected assignment, including those built from null physical
                    // names, to this server's own channel-input function.
                    IoPhysicalDeviceNameAssignerFunction multiChannelInputFunction = GetChannelInputFunction(routePoint);
                    multiChannelInputFunction?.SendToDisplays(new DomainNamesValueEventArgs(masterChannelInputAssignments));
                }
            }
        }
    }
}
