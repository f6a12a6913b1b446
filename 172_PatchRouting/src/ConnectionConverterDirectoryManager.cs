/*
 * Converts imported patch records into routes and converts existing domain routes back into patch
 * records. Import resolves each patch's destination with the destination translator and its source
 * with every source translator. Export does the reverse for each domain and route pair. In both
 * directions a source is accepted only when exactly one source translator resolves it. Failures
 * are written to the trace log, and failures where a translator supplies detail text are also
 * posted to the status bar through CreateStatusMessage.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DanteEnabledDevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PatchRouting
{
    /// <summary>Converts between connection specifications and specific domain routes using DirectoryManagers.</summary>
    class ConnectionConverterDirectoryManager
    {
        /// <summary>
        /// One trace source is shared by all instances, so every conversion logs under the same
        /// name.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("Translator");

        /// <summary>
        /// Used in both directions: DisconnectEditor maps a patch destination to an Address on
        /// import, and SortStore maps a domain Address back to a destination record on export.
        /// </summary>
        private readonly PackageLoaderDirectoryManager destinationTranslator = new ActivatorScopeDirectoryManager();
        /// <summary>
        /// Every translator in this array is queried for every source. A source that two
        /// translators both resolve is therefore treated as ambiguous and dropped.
        /// </summary>
        private readonly DockingPaneStreamDirectoryManager[] sourceTranslators = new DockingPaneStreamDirectoryManager[]
        {
            new GroupStackDirectoryManager(),
            new DeploymentStackDirectoryManager(),
            new VectorTypeDirectoryManager(),
        };




        /// <summary>Constructor.</summary>
        public ConnectionConverterDirectoryManager()
        {
        }





        /// <summary>Creates a status message with the format:
        /// "{channel} {falseaddr}: {additionalinfo}".</summary>
        /// <param name="patch">The channel.</param>
        /// <param name="falseaddr">The false address for the status message (can be omitted).</param>
        /// <param name="additionalInfo">The additional info for the status message (can be omitted).</param>
        /// <returns>A status message.</returns>
        private string CreateStatusMessage(DatabaseCollectionDirectoryManager patch, string falseaddr, string additionalInfo)
        {
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            // With a null patch the channel prefix is omitted. For example, Id "4", Index "2",
            // text "patch not imported" and detail "X not found" give "Channel 4.2 patch not
            // imported: X not found".
            if (patch != null)
            {
                message.Append("Channel ");
                message.Append(patch.Destination.Id);
                if (!string.IsNullOrEmpty(patch.Destination.Index))
                {
                    message.Append(".");
                    message.Append(patch.Destination.Index);
                }
            }
            if (!string.IsNullOrEmpty(falseaddr))
            {
                // Separators are added only when text already precedes them, so omitted parts
                // leave no leading space or colon.
                if (message.Length > 0)
                {
                    message.Append(" ");
                }
                message.Append(falseaddr);
            }
            if (!string.IsNullOrEmpty(additionalInfo))
            {
                if (message.Length > 0)
                {
                    message.Append(": ");
                }
                message.Append(additionalInfo);
            }
            return message.ToString();
        }

        /// <summary>Creates a status message with the format:
        /// "{falseaddr}: {additionalinfo}".</summary>
        /// <param name="route">The route the message concerns.</param>
        /// <param name="falseaddr">The false address for the status message (can be omitted).</param>
        /// <param name="additionalInfo">The additional info for the status message (can be omitted).</param>
        /// <returns>A status message.</returns>
        private string CreateStatusMessage(KeyValuePair<Domain, Route> route, string falseaddr, string additionalInfo)
        {
            // The route argument is not read, so export messages never name a channel. The result
            // is "{falseaddr}: {additionalInfo}", or just whichever of the two is non-empty.
            System.Text.StringBuilder message = new StringBuilder();
            if (!string.IsNullOrEmpty(falseaddr))
            {
                if (message.Length > 0)
                {
                    message.Append(" ");
                }
                message.Append(falseaddr);
            }
            if (!string.IsNullOrEmpty(additionalInfo))
            {
                if (message.Length > 0)
                {
                    message.Append(": ");
                }
                message.Append(additionalInfo);
            }
            return message.ToString();
        }



        /// <summary>Converts patch specifications into routes.</summary>
        /// <param name="patches">The patch specifications to convert.</param>
        /// <returns>The converted routes.</returns>
        public List<TextFileConverterDirectoryManager> BatchBuildServer(IEnumerable<DatabaseCollectionDirectoryManager> patches)
        {
            // Accepted routes are collected in this object, and its RouteSpecifications list is
            // the method's result.
            CommandDirectoryManager routes = new CommandDirectoryManager();
            foreach (DatabaseCollectionDirectoryManager patch in patches)
            {
                Address? destination;
                string falseaddr;
                destination = destinationTranslator.DisconnectEditor(patch.Destination, out falseaddr);
                // A missing or fully masked destination drops the patch. The status bar is told
                // only when the translator supplied a reason, while the trace log always records
                // the drop.
                if (!destination.HasValue || destination.Value.IsFullyMasked)
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Destination found for {0}", patch.Destination);
                    if (falseaddr != null)
                    {
                        StatusBar.SendMessage(new ErrorMsgEventArgs(CreateStatusMessage(patch, "patch not imported", falseaddr), MsgAssignerArgs.StatusMessageDuration.Long));
                    }
                }
                else if ("none".Equals(patch.Source.Id?.ToLower()))
                {
                    // A source Id of "none" in any letter case marks a deliberately unrouted
                    // destination, which is stored with a fully masked source. A null Id gives a
                    // null lowercase value, so it falls through to the next test instead.
                    routes.ReplaceDomain(Address.FullyMasked, destination.Value);
                }
                else if (!string.IsNullOrEmpty(patch.Source.Name) && !string.IsNullOrEmpty(patch.Source.Id))
                {
                    // Each translator's ImportSource call may post its own status message, even
                    // when another translator resolves the source.
                    List<Address?> sources = sourceTranslators
                        .Select(translator => ImportSource(translator, patch))
                        .Where(address => address.HasValue)
                        .ToList();
                    // FirstOrDefault on a list of nullable Addresses yields null when the list is
                    // empty, which is the "no sources" case below.
                    Address? source = sources.FirstOrDefault();
                    if (!source.HasValue)
                    {
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Sources found for {0}", patch.Source);
                    }
                    else if (sources.Count != 1)
                    {
                        // An ambiguous source is logged as an error and the patch is dropped
                        // without any status bar message.
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", patch.Source);
                    }
                    else
                    {
                        routes.ReplaceDomain(source.Value, destination.Value);
                    }
                }
                else
                {
                    // This branch is reached when the destination resolved but the source is
                    // neither "none" nor has both a name and an Id.
                    StatusBar.SendMessage(new ErrorMsgEventArgs(CreateStatusMessage(patch, "patch not imported", "incomplete data"), MsgAssignerArgs.StatusMessageDuration.Long));
                }
            }
            return routes.RouteSpecifications;
        }

        /// <summary>Converts routes into connection specifications.</summary>
        /// <param name="routes">The routes to convert.</param>
        /// <returns>The converted connection specifications.</returns>
        public IEnumerable<DatabaseCollectionDirectoryManager> SaveReference(IEnumerable<KeyValuePair<Domain, Route>> routes)
        {
            List<DatabaseCollectionDirectoryManager> patches = new List<DatabaseCollectionDirectoryManager>();
            foreach (KeyValuePair<Domain, Route> route in routes)
            {
                // A null domain has no address to translate, so the pair is skipped before any
                // translator is called.
                if (route.Key == null)
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Destination Address provided");
                    continue;
                }
                PaneStreamDirectoryManager destination; string falseaddr;
                // falseaddr is set by the destination translator and only matters when the lookup
                // returns null.
                destination = destinationTranslator.SortStore(route.Key.Address, out falseaddr);
                if (destination == null)
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Destination found for {0}", route.Key.Address);
                    if (falseaddr != null)
                    {
                        StatusBar.SendMessage(new ErrorMsgEventArgs(CreateStatusMessage(route, "patch not exported", falseaddr), MsgAssignerArgs.StatusMessageDuration.Long));
                    }
                    continue;
                }
                // The source stays null when the route or its source is missing. The patch is then
                // still exported with a destination only.
                MenuStreamDirectoryManager source = null;
                if (route.Value?.Source != null)
                {
                    // All translators are asked, mirroring import. ExportSource is only reached
                    // when route.Value.Source is non-null, which it relies on.
                    List<MenuStreamDirectoryManager> sources = sourceTranslators
                        .Select(translator => ExportSource(translator, route))
                        .WhereNotNull()
                        .ToList();
                    // More than one match is ambiguous and no match is unresolvable. Either way
                    // the route is skipped, so a destination never appears with a guessed source.
                    if (sources.Count > 1)
                    {
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", route.Value.Source.Address);
                        continue;
                    }
                    else if (sources.Count < 1)
                    {
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "No Sources found for {0}", route.Value.Source.Address);
                        continue;
                    }
                    else
                    {
                        source = sources.First();
                    }
                }
                // Patches are added in the order the routes are enumerated.
                patches.Add(new DatabaseCollectionDirectoryManager(destination, source));
            }
            return patches;
        }

        /// <summary>Translates the source of a patch specification into an Address using the provided
        /// DirectoryManager, reporting any failure information on the status bar.</summary>
        /// <param name="translator">The DirectoryManager to translate with.</param>
        /// <param name="patch">The patch specification.</param>
        /// <returns>The source Address, or null.</returns>
        private Address? ImportSource(DockingPaneStreamDirectoryManager translator, DatabaseCollectionDirectoryManager patch)
        {
            string falseaddr;
            // A translator that does not handle this source type returns null, usually without
            // detail text, so only failures that carry a reason reach the status bar.
            Address? address = translator.ShowSymbol(patch.Source, out falseaddr);
            if (!address.HasValue && falseaddr != null)
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs(CreateStatusMessage(patch, "patch not imported", falseaddr), MsgAssignerArgs.StatusMessageDuration.Long));
            }
            return address;
        }

        /// <summary>Translates the source of a route into a MenuStreamDirectoryManager using the provided
        /// DirectoryManager, reporting any failure information on the status bar.</summary>
        /// <param name="translator">The DirectoryManager to translate with.</param>
        /// <param name="route">The route.</param>
        /// <returns>The source data, or null.</returns>
        private MenuStreamDirectoryManager ExportSource(DockingPaneStreamDirectoryManager translator, KeyValuePair<Domain, Route> route)
        {
            string falseaddr;
            // route.Value.Source is dereferenced without a check, because SaveReference calls this
            // method only after confirming the source exists.
            MenuStreamDirectoryManager source = translator.DetachPackage(route.Value.Source.Address, out falseaddr);
            if (source == null && falseaddr != null)
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs(CreateStatusMessage(route, "patch not exported", falseaddr), MsgAssignerArgs.StatusMessageDuration.Long));
            }
            return source;
        }

    }
}
