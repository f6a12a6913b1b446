/*
 * Translates patches both ways between imported patch records and router addresses.
 * AllocateBookmark resolves each imported patch's destination with one destination translator and
 * its source with three source translators, of which exactly one must match. The result is a list
 * of route specifications. DisconnectBitmap does the reverse for destination domains paired with
 * their current route, building patches whose source may be null. Patches that can't be resolved
 * are skipped with a trace line and, when a translator supplies an error text, a long status-bar
 * error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PatchRouting
{
    internal class MethodTypeMethodTree
    {
        #region Fields

        /// <summary>
        /// One translator serves every destination: SelectDockingPane on import and CheckDatabase
        /// on export.
        /// </summary>
        private readonly ProcessScopeMethodTree destinationTranslator = new MemoryManagerMethodTree();

        /// <summary>
        /// Every source is offered to all three translators. A match counts only when exactly one
        /// of them answers, so the array order only decides the order in which their status
        /// messages appear.
        /// </summary>
        private readonly BookmarkTypeMethodTree[]
            sourceTranslators = new BookmarkTypeMethodTree[]
            {
                new StubInfoMethodTree(), new TextFileManagerMethodTree(), new LineSiteMethodTree()
            };

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("Translator");

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns one route specification per patch that resolves. A failing patch never stops the
        /// loop, so the result can be shorter than the input or empty.
        /// </summary>
        public List<MemoryListMethodTree> AllocateBookmark(
            IEnumerable<ClientQueueMethodTree> patches)
        {
            var routingSpecs = new WindowTreeMethodTree();

            foreach (var patch in patches)
            {
                // Get the Destination
                var destinationAddress = this.destinationTranslator.SelectDockingPane(patch.Destination, out var destinationResult);

                if (destinationAddress == null || destinationAddress.Value.IsFullyMasked)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", patch.Destination);
                    // The status bar only hears about a missing destination when the translator
                    // gave a reason; otherwise it is only traced.
                    if (destinationResult != null)
                    {
                        StatusBar.SendMessage(new ErrorMsgEventArgs($"{FormatImportMessage(patch, "patch not imported", destinationResult)}",
                            MsgAssignerArgs.StatusMessageDuration.Long));
                    }
                    continue;
                }

                // Source is none so we will create a source of none to device route
                if (string.Equals("none",
                    patch.Source.Id,
                    StringComparison.OrdinalIgnoreCase))
                {
                    // A source id of "none", in any letter case, routes the fully masked address
                    // to the destination. This check runs before the name and id validation, so
                    // such a patch is accepted even with an empty source name.
                    routingSpecs.PublishLine(Address.FullyMasked, destinationAddress.Value);
                    continue;
                }

                // Ensure device name and type are valid
                if (string.IsNullOrEmpty(patch.Source.Name) || string.IsNullOrEmpty(patch.Source.Id))
                {
                    // A null source id also ends up here, because the "none" comparison above is
                    // false for null.
                    StatusBar.SendMessage(new ErrorMsgEventArgs($"{FormatImportMessage(patch, "patch not imported", "incomplete data")}",
                        MsgAssignerArgs.StatusMessageDuration.Long));
                    continue;
                }

                // Get the Sources
                var sourceAddresses = sourceTranslators
                                      .Select(selectionPlane => ImportSource(selectionPlane, patch))
                                      .Where(address => address != null)
                                      .ToList();

                // Check we don't have too many address matches
                var sourceAddress = sourceAddresses.FirstOrDefault();
                // An empty list means no translator matched; each one that returned an error text
                // has already posted its own status message through ImportSource.
                if (sourceAddress == null)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", patch.Source);
                    continue;
                }

                // Past the null check, a count other than one means two or more translators
                // claimed the source, so the patch is dropped rather than guessed.
                if (sourceAddresses.Count != 1)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", patch.Source);
                    continue;
                }

                // Finally add the route specification
                routingSpecs.PublishLine(sourceAddress.Value,
                    destinationAddress.Value);
            }

            return routingSpecs.RouteSpecifications;
        }

        /// <summary>
        /// Builds one patch per destination key that resolves. A null route, or a route without a
        /// source, gives a patch with a null source instead of a skip.
        /// </summary>
        public IEnumerable<ClientQueueMethodTree> DisconnectBitmap(
            IEnumerable<KeyValuePair<Domain, Route>> destinationSources)
        {
            var translatedChannelsList = new List<ClientQueueMethodTree>();

            foreach (var kvpDestinationSource in destinationSources)
            {
                if (kvpDestinationSource.Key == null)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "No Destination Address provided");
                    continue;
                }

                // Get Destination
                var routingDestination = 
                    this.destinationTranslator.CheckDatabase(kvpDestinationSource.Key.Address, out var destinationResult);
                if (routingDestination == null)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", kvpDestinationSource.Key.Address);
                    if (destinationResult != null)
                    {
                        StatusBar.SendMessage(new ErrorMsgEventArgs(
                            $"{FormatExportMessage(kvpDestinationSource, "patch not exported", destinationResult)}",
                            MsgAssignerArgs.StatusMessageDuration.Long));
                    }
                    continue;
                }

                // Get Source
                // Passthrough so allow source to be null
                MemoryOptionsMethodTree routingSource = null;
                if (kvpDestinationSource.Value?.Source != null)
                {
                    var routingSources = sourceTranslators
                               .Select(it =>
                                   ExportSource(it, kvpDestinationSource))
                               .WhereNotNull()
                               .ToList();

                    // This keeps the same exactly-one rule as import: zero or several matching
                    // translators drop the whole patch, not just its source.
                    if (routingSources.Count < 1)
                    {
                        Log.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", kvpDestinationSource.Value.Source.Address);
                        continue;
                    }

                    if (routingSources.Count > 1)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", kvpDestinationSource.Value.Source.Address);
                        continue;
                    }

                    routingSource = routingSources.First();
                }

                translatedChannelsList.Add(new ClientQueueMethodTree(routingDestination, routingSource));
            }

            return translatedChannelsList;
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Posts a status message only when CopyConnection returns no address together with an
        /// error text. A null address with no error is a silent decline, so translators that don't
        /// recognize the source stay quiet.
        /// </summary>
        private Address? ImportSource(BookmarkTypeMethodTree translator, ClientQueueMethodTree patch)
        {
            var address = translator.CopyConnection(patch.Source, out var error);
            if (address == null && error != null)
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs(FormatImportMessage(patch, "patch not imported", error),
                    MsgAssignerArgs.StatusMessageDuration.Long));
            }
            return address;
        }

        /// <summary>
        /// This is the export counterpart of ImportSource, passing the route's source address to
        /// OrderToolbar, with the same rule for telling the status bar.
        /// </summary>
        private MemoryOptionsMethodTree ExportSource(BookmarkTypeMethodTree translator, KeyValuePair<Domain, Route> destinationSource)
        {
            var source = translator.OrderToolbar(destinationSource.Value.Source.Address, out var error);
            if (source == null && error != null)
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs(FormatExportMessage(destinationSource, "patch not exported", error),
                    MsgAssignerArgs.StatusMessageDuration.Long));
            }
            return source;
        }

        /// <summary>
        /// Joins the parts that are present. For example, destination Id "12", Index "2", message
        /// "patch not imported" and reason "incomplete data" give "Channel 12.2 patch not imported:
        /// incomplete data". Without an Index the text starts "Channel 12".
        /// </summary>
        private string FormatImportMessage(ClientQueueMethodTree patch, string message, string reason)
        {
            StringBuilder result = new StringBuilder();
            if (patch != null)
            {
                result.Append("Channel ");
                result.Append(patch.Destination.Id);
                if (!string.IsNullOrEmpty(patch.Destination.Index))
                {
                    result.Append(".");
                    result.Append(patch.Destination.Index);
                }
            }
            if (!string.IsNullOrEmpty(message))
            {
                if (result.Length > 0)
                {
                    result.Append(" ");
                }
                result.Append(message);
            }
            if (!string.IsNullOrEmpty(reason))
            {
                if (result.Length > 0)
                {
                    result.Append(": ");
                }
                result.Append(reason);
            }
            return result.ToString();
        }
        
        /// <summary>
        /// Uses the same joining without the channel prefix, so "patch not exported" with reason "X
        /// not found" gives "patch not exported: X not found".
        /// </summary>
        private string FormatExportMessage(KeyValuePair<Domain, Route> destinationSource, string message, string reason)
        {
            StringBuilder result = new StringBuilder();
            if (!string.IsNullOrEmpty(message))
            {
                if (result.Length > 0)
                {
                    result.Append(" ");
                }
                result.Append(message);
            }
            if (!string.IsNullOrEmpty(reason))
            {
                if (result.Length > 0)
                {
                    result.Append(": ");
                }
                result.Append(reason);
            }
            return result.ToString();
        }
        #endregion
    }
}
