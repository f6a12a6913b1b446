/*
 * Translates patch routes in both directions by pairing one destination translator with three
 * source translators. JoinCommand resolves each location-based route to addresses and stores every
 * resolved source and destination pair in a fresh serializer, returning its RouteSpecifications.
 * ChangeVector turns Domain/Route pairs back into location-based routes. In both directions a
 * source is accepted only when exactly one translator resolves it. Failures go to trace events
 * and, where a translator supplies a reason, to long-duration status-bar errors built by the two
 * message formatters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PatchRouting
{
    /// <summary>
    /// Queue for translating Locations to Channels.
    /// </summary>
    class AssistantManagerActivityQueue
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Translator");

        /// <summary>
        /// Shared by both directions: ConnectEmulator serves import and FreeCondition serves
        /// export.
        /// </summary>
        private readonly ClientLoaderActivityQueue destinationTranslator = new PageContextActivityQueue();

        /// <summary>
        /// Every source is offered to all three translators. Order only affects which failure
        /// messages are posted first, because a match counts only when it is the sole match.
        /// </summary>
        private readonly AssemblyActivityQueue[] sourceTranslators =
		{
			new PaneDictionaryActivityQueue (),
			new PaneServiceActivityQueue (),
			new DriveConverterActivityQueue ()
		};

        /// <summary>
        /// Joins the parts that are present, e.g. Destination Id "12", Index "2", action "patch not
        /// imported" and reason "channel not configured" give "Channel 12.2 patch not imported:
        /// channel not configured"; with a null route and empty action only the reason is returned.
        /// </summary>
        private string FormatImportMessage(AssistantConverterActivityQueue route, string action, string reason)
        {
            StringBuilder builder = new StringBuilder();

            if (route != null)
            {
                builder.Append("Channel ");
                builder.Append(route.Destination.Id);
                if (!string.IsNullOrEmpty(route.Destination.Index))
                {
                    builder.Append(".");
                    builder.Append(route.Destination.Index);
                }
            }

            if (!string.IsNullOrEmpty(action))
            {
                if (builder.Length > 0)
                {
                    builder.Append(" ");
                }

                builder.Append(action);
            }

            if (!string.IsNullOrEmpty(reason))
            {
                if (builder.Length > 0)
                {
                    builder.Append(": ");
                }

                builder.Append(reason);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Uses the same joining rules as FormatImportMessage but with no channel prefix, so action
        /// "patch not exported" and reason "x" give "patch not exported: x"; an empty action and
        /// reason give an empty string.
        /// </summary>
        private string FormatExportMessage(KeyValuePair<Domain, Route> route, string action, string reason)
        {
            StringBuilder builder = new StringBuilder();

            if (!string.IsNullOrEmpty(action))
            {
                if (builder.Length > 0)
                {
                    builder.Append(" ");
                }

                builder.Append(action);
            }

            if (!string.IsNullOrEmpty(reason))
            {
                if (builder.Length > 0)
                {
                    builder.Append(": ");
                }

                builder.Append(reason);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Routes that fail at any step are skipped rather than aborting the loop, so the result
        /// holds only the routes that resolved fully.
        /// </summary>
        public List<EditorInfoActivityQueue> JoinCommand(IEnumerable<AssistantConverterActivityQueue> routes)
        {
            // Created per call; FindStore adds to it and RouteSpecifications is read once after
            // the loop.
            EmulatorSerializerActivityQueue serializer = new EmulatorSerializerActivityQueue();
            foreach (AssistantConverterActivityQueue route in routes)
            {
                string statusMessage;
                Address? sourceAddress;
                var destinationAddress = destinationTranslator.ConnectEmulator(route.Destination, out statusMessage);
                // A fully masked destination is handled like a missing one, so the route is
                // skipped.
                if (destinationAddress == null || destinationAddress.Value.IsFullyMasked)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", route.Destination);
                    // Translators may fail without a reason; only failures that carry one reach
                    // the status bar.
                    if (statusMessage != null)
                    {
                        StatusBar.SendMessage(new ErrorMsgEventArgs(FormatImportMessage(route, "patch not imported", statusMessage), MsgAssignerArgs.StatusMessageDuration.Long));
                    }
                }
                else if ("none".Equals(route.Source.Id?.ToLower()))
                {
                    // A source id of "none" in any letter case stores the destination with
                    // Address.FullyMasked as its source. A null Id fails this test and falls
                    // through to the completeness check.
                    serializer.FindStore(Address.FullyMasked, destinationAddress.Value);
                }
                else if (!string.IsNullOrEmpty(route.Source.Name) && !string.IsNullOrEmpty(route.Source.Id))
                {
                    // Find source address.
                    List<Address?> potentialSourceAddresses = sourceTranslators
                        .Select(provider =>
                        {
                            string sourceMessage;
                            // ToList forces every translator to run. A translator that fails with
                            // a reason therefore posts its error even when another translator
                            // resolves the source.
                            Address? address = provider.ClosePartition(route.Source, out sourceMessage);
                            if (!address.HasValue && sourceMessage != null)
                            {
                                StatusBar.SendMessage(new ErrorMsgEventArgs(FormatImportMessage(route, "patch not imported", sourceMessage), MsgAssignerArgs.StatusMessageDuration.Long));
                            }
                            return address;
                        })
                        .Where(address => address != null).ToList();

                    // Nulls were already filtered out, so this is null only when no translator
                    // matched.
                    sourceAddress = potentialSourceAddresses.FirstOrDefault();

                    if (sourceAddress == null)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", route.Source);
                    }
                    else if (potentialSourceAddresses.Count != 1)
                    {
                        // Two or more matches make the source ambiguous, and the route is dropped
                        // with an error trace.
                        trace.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", route.Source);
                    }
                    else
                    {
                        serializer.FindStore(sourceAddress.Value, destinationAddress.Value);
                    }
                }
                else
                {
                    // Reached when the source id is not "none" and its Name or Id is null or
                    // empty.
                    StatusBar.SendMessage(new ErrorMsgEventArgs(FormatImportMessage(route, "patch not imported", "incomplete data"), MsgAssignerArgs.StatusMessageDuration.Long));
                }
            }

            return serializer.RouteSpecifications;
        }

        /// <summary>
        /// Returns a fully built list. Entries whose destination or source cannot be resolved
        /// uniquely are left out.
        /// </summary>
        public IEnumerable<AssistantConverterActivityQueue> ChangeVector(IEnumerable<KeyValuePair<Domain, Route>> routes)
        {
            List<AssistantConverterActivityQueue> result = new List<AssistantConverterActivityQueue>();
            foreach (KeyValuePair<Domain, Route> route in routes)
            {
                // Casting to object bypasses any == overload on Domain, so this is a plain
                // reference null test.
                if ((object)route.Key == null)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "No Destination Address provided");
                    continue;
                }

                string statusMessage;
                // A null result with a reason is reported on the status bar; without a reason only
                // the trace records it.
                SymbolSerializerActivityQueue formattedDestination = destinationTranslator.FreeCondition(route.Key.Address, out statusMessage);
                if (formattedDestination == null)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", route.Key.Address);
                    if (statusMessage != null)
                    {
						StatusBar.SendMessage(new ErrorMsgEventArgs(FormatExportMessage(route,"patch not exported", statusMessage), MsgAssignerArgs.StatusMessageDuration.Long));
                    }
                    continue;
                }

                // Stays null when the route has no value or no source, and such routes are still
                // added with a null source.
                MenuItemDictionaryActivityQueue formattedSource = null;
                if (route.Value?.Source != null)
                {
                    // Find source address.
                    List<MenuItemDictionaryActivityQueue> potentialSourceAddresses =
                        sourceTranslators.Select(provider =>
                        {
                            string sourceMessage;
                            MenuItemDictionaryActivityQueue source = provider.DeleteStub(route.Value.Source.Address, out sourceMessage);
                            if (source == null && sourceMessage != null)
                            {
                                StatusBar.SendMessage(new ErrorMsgEventArgs(FormatExportMessage(route, "patch not exported", sourceMessage), MsgAssignerArgs.StatusMessageDuration.Long));
                            }
                            return source;
                        }).WhereNotNull().ToList();

                    // Unlike a route with no source at all, a source that no translator recognises
                    // drops the whole route.
                    if (potentialSourceAddresses.Count < 1)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", route.Value.Source.Address);
                        continue;
                    }
                    // Ambiguity is treated the same as in JoinCommand: the route is dropped with
                    // an error trace.
                    if (potentialSourceAddresses.Count > 1)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", route.Value.Source.Address);
                        continue;
                    }
                    formattedSource = potentialSourceAddresses.First();
                }

                result.Add(new AssistantConverterActivityQueue(formattedDestination, formattedSource));
            }

            return result;
        }
    }
}
