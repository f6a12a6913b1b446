/*
 * Converts routing data both ways between line-scope rows (id, name and type strings) and routing
 * addresses. InsertXmlFile resolves each row's destination with the destination translator, then
 * asks every source translator and accepts the source only when exactly one of them answers; each
 * resolved pair goes into a builder. BatchBuildMemory runs the reverse path from domain/route
 * pairs to line-scope entries under the same exactly-one rule. A row that cannot be resolved is
 * skipped, logged in most cases, so one bad row never stops the rest.
 */
namespace RecallableRouting
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Class to convert from a long-form description of a route to
    /// a shorthand description. 
    /// </summary>
    internal class BookmarkTokenDatabaseEditor
    {
        /// <summary>
        /// Translators to Translate addresses to Pretty Names.
        /// </summary>
        private readonly ActivityResolverDatabaseEditor destinationTranslator = new ClientResolverDatabaseEditor();

        /// <summary>
        /// Translators to translate from Line Scope to descriptions.
        /// </summary>
        private readonly XmlFileSettingsDatabaseEditor[] sourceTranslators = new XmlFileSettingsDatabaseEditor[]
                    {
                        new ConnectionConverterDatabaseEditor(), new PackageTableDatabaseEditor(),
                        new ActivatorLayoutDatabaseEditor()
                    };

        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Translator");

        /// <summary>
        /// Convert from LineScope file to internal routing file.
        /// </summary>
        /// <param name="lineRoutes">The Line Scope data.</param>
        /// <returns>A list of Route Specifications.</returns>
        public List<ActivatorScopeDatabaseEditor> InsertXmlFile(IEnumerable<LineScopeDatabaseEditor> lineRoutes)
        {
            // Collects each resolved source/destination pair; its RouteSpecifications are the
            // method's result.
            var builder = new DockingPaneScopeDatabaseEditor();

            // convert from Line Route to Label route.
            foreach (var lineRoute in lineRoutes)
            {
                var supposedDestination = this.destinationTranslator.BatchBuildMemory(lineRoute.Destination);

                // A destination that resolves only to a fully masked address counts as unresolved,
                // just like no value.
                if (!supposedDestination.HasValue || supposedDestination.Value.IsFullyMasked)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", lineRoute.Destination);
                    continue;
                }

                // A source id of "none" in any letter case yields a route from the fully masked
                // address. It is checked before the empty name/id test, so such a row needs no
                // source name.
                if ("none".Equals(lineRoute.Source.Id.ToLower()))
                {
                    builder.ExtractControl(Address.FullyMasked, supposedDestination.Value);
                    continue;
                }

                // Rows with an empty source name or id are dropped without a trace message.
                if (string.IsNullOrEmpty(lineRoute.Source.Name) || string.IsNullOrEmpty(lineRoute.Source.Id))
                {
                    continue;
                }

                // Every translator is queried, not just the first hit, so that ambiguity can be
                // detected below.
                var potentialSources = this.sourceTranslators.Select(translator => translator.TestEmulator(lineRoute.Source)).Where(source => source.HasValue).ToList();

                var supposedSource = potentialSources.FirstOrDefault();

                // An empty list makes FirstOrDefault return a default with no value, so this
                // catches the no-match case.
                if (!supposedSource.HasValue)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", lineRoute.Source);
                    continue;
                }

                // For example, if two translators both recognise the source, the count is 2 and
                // the row is rejected rather than picking one arbitrarily.
                if (potentialSources.Count != 1)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", lineRoute.Source);
                    continue;
                }

                builder.ExtractControl(supposedSource.Value, supposedDestination.Value);
            }

            return builder.RouteSpecifications;
        }

        /// <summary>
        /// Convert from Routes to list of LineRoutes.
        /// </summary>
        /// <param name="routes">Routes to convert from.</param>
        /// <returns>List of Translated Routes.</returns>
        public IEnumerable<LineScopeDatabaseEditor> BatchBuildMemory(IEnumerable<KeyValuePair<Domain, Route>> routes)
        {
            var linedRoutes = new List<LineScopeDatabaseEditor>();
            foreach (var route in routes)
            {
                // A pair with no domain key has no destination address to translate.
                if (route.Key == null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "No Destination Address provided");
                    continue;
                }

                var supposedDestination = this.destinationTranslator.InsertXmlFile(route.Key.Address);

                if (supposedDestination == null)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", route.Key.Address);
                    continue;
                }

                // Stays null when the route has no source; the row is still emitted, and
                // ControlResolverDatabaseEditor.ToRow writes empty source columns for it.
                RegistryAttributeDatabaseEditor supposedSource = null;
                if (route.Value?.Source != null)
                {
                    // As in InsertXmlFile, all translators are asked and exactly one non-null
                    // answer is required; zero or several skip the route.
                    var possibleSources = this.sourceTranslators.Select(translator => translator.DisconnectStub(route.Value.Source.Address)).WhereNotNull().ToList();
                    if (possibleSources.Count < 1)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", route.Value.Source.Address);
                        continue;
                    }

                    if (possibleSources.Count > 1)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", route.Value.Source.Address);
                        continue;
                    }

                    supposedSource = possibleSources.First();
                }

                linedRoutes.Add(new LineScopeDatabaseEditor(supposedDestination, supposedSource));
            }

            return linedRoutes;
        }
    }
}
