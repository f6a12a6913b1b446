/*
 * Converts between patch records and routes in both directions, using one destination translator
 * and three source translators. GenerateAssembly turns each patch into a source-to-destination
 * address pair in a route builder. DisconnectPage turns each destination domain and its route into
 * a patch record. In both directions every source translator is asked, and a source is used only
 * when exactly one of them gives a result; zero or several results skip the patch with a trace
 * entry. Errors reported by translators go to the status bar as "patch not imported" or "patch not
 * exported" messages.
 */
namespace PatchRouting;

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.StatusBarLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

class FileQueueEditorSerializer
{
    private readonly MethodScopeEditorSerializer destinationTranslator = new IconQueueEditorSerializer();
    /// <summary>
    /// All three translators are queried for every patch rather than stopping at the first match.
    /// If two accept the same record or address, the patch is dropped as ambiguous.
    /// </summary>
    private readonly ProjectListEditorSerializer[] sourceTranslators =
    {
        new PartitionEditorEditorSerializer(),
        new AssistantEditorEditorSerializer(),
        new SolutionTreeEditorSerializer()
    };

    private static readonly SeverityTraceSource trace =
        new ("Translator");

    /// <summary>
    /// Example: destination Id "3", Index "2", action "patch not imported" and reason "incomplete
    /// data" give "Channel 3.2 patch not imported: incomplete data". The index part appears only
    /// when the index is set, and each separator only when text already precedes it. A null patch
    /// leaves out the channel part.
    /// </summary>
    private string FormatImportMessage(SelectionProviderEditorSerializer patch, string
        action, string reason)
    {
        StringBuilder message = new ();
        if (patch != null)
        {
            message.Append ("Channel ");
            message.Append (patch.Destination.Id);

            if (!string.IsNullOrEmpty (patch.Destination.Index))
            {
                message.Append (".");
                message.Append (patch.Destination.Index);
            }
        }

        if (!string.IsNullOrEmpty (action))
        {
            if (message.Length > 0) message.Append (" ");
            message.Append (action);
        }

        if (!string.IsNullOrEmpty (reason))
        {
            if (message.Length > 0) message.Append (": ");
            message.Append (reason);
        }

        return message.ToString();
    }

    /// <summary>
    /// Produces "action: reason", dropping either part when it is empty and the colon when there is
    /// no action.
    /// </summary>
    private string FormatExportMessage
        (KeyValuePair<PRIRORA.SolraLor.Domains.Domain, PRIRORA.RoutingEngine.Route> route, string
            action, string reason)
    {
        StringBuilder message = new ();
        if (!string.IsNullOrEmpty (action))
        {
            if (message.Length > 0) message.Append (" ");
            message.Append (action);
        }

        if (!string.IsNullOrEmpty (reason))
        {
            if (message.Length > 0) message.Append (": ");
            message.Append (reason);
        }

        return message.ToString();
    }

    public List<ImageTreeEditorSerializer> GenerateAssembly (IEnumerable < SelectionProviderEditorSerializer>
                          patches)
    {
        // Collects source and destination address pairs; its RouteSpecifications become the
        // result.
        var routes = new DatabaseTypeEditorSerializer();
        foreach (SelectionProviderEditorSerializer patch in patches)
        {
            var destAddress = this.destinationTranslator.LoadMenu (patch.Destination, out string destinationError);
            // A fully masked destination is treated the same as a missing one: the patch is
            // skipped, and the status bar is notified only if the translator gave an error.
            if (!destAddress.HasValue || destAddress.Value.IsFullyMasked)
            {
                trace.TraceEvent (TraceEventType.Information, 0,"No Destination found for {0}", patch.Destination);
                if (destinationError != null)
                {
                    StatusBar.SendMessage (new ErrorMsgEventArgs (FormatImportMessage (patch, "patch not imported", destinationError), MsgAssignerArgs.StatusMessageDuration.Medium));
                }
            }
            else if ("none".Equals (patch.Source?.Id?.ToLower()))
            {
                // A source ID of "none", in any letter case, records the fully masked address as
                // the source for this destination.
                routes.ReplaceBuilder (Address.FullyMasked, destAddress.Value);
            }
            else if (!string.IsNullOrEmpty (patch.Source?.Name) && !string.IsNullOrEmpty (patch.Source.Id))
            {
                // Select is lazy; ToList forces every translator to run so that each can post its
                // own error, and it keeps only the addresses that were found.
                var listAddresses = sourceTranslators.Select (translator =>
                                                 {
                                                     var candidate = translator.ConnectDatabase (patch.Source, out string sourceError);
                                                     if (!candidate.HasValue && sourceError != null)
                                                     {
                                                         StatusBar.SendMessage (new ErrorMsgEventArgs (FormatImportMessage (patch, "patch not imported", sourceError), MsgAssignerArgs.StatusMessageDuration.Medium));
                                                     }
                                                     return candidate;
                                                 })
                                             .Where (address => address.HasValue)
                                             .ToList();
                // On an empty list this yields a null Address?, which the next check reports as no
                // source.
                var availableAddress = listAddresses.FirstOrDefault();
                if (!availableAddress.HasValue)
                {
                    trace.TraceEvent (TraceEventType.Information, 0, "No Sources found for {0}", patch.Source);
                }
                else if (listAddresses.Count > 1)
                {
                    // An ambiguous match adds no route for this destination.
                    trace.TraceEvent (TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", patch.Source);
                }
                else
                {
                    // Adds the single matched source and the destination to the builder.
                    routes.ReplaceBuilder (availableAddress.Value, destAddress.Value);
                }
            }
            else
            {
                // Reached when the source is missing, lacks a name or an ID, and its ID is not
                // "none".
                StatusBar.SendMessage (new ErrorMsgEventArgs (FormatImportMessage (patch, "patch not imported", "incomplete data"), MsgAssignerArgs.StatusMessageDuration.Medium));
            }
        }
        // Patches that were skipped leave no entry in the result.
        return routes.RouteSpecifications;
    }

    /// <summary>
    /// Builds one patch per route entry whose destination domain can be translated. Entries with a
    /// null key or an untranslatable destination are skipped, as are entries whose source matches
    /// no translator or more than one.
    /// </summary>
    public IEnumerable<SelectionProviderEditorSerializer> DisconnectPage (IEnumerable<KeyValuePair<PRIRORA.SolraLor.Domains.Domain, PRIRORA.RoutingEngine.Route>>
                        routes)
    {
        var patches = new List<SelectionProviderEditorSerializer>();
        foreach (KeyValuePair<PRIRORA.SolraLor.Domains.Domain, PRIRORA.RoutingEngine.Route> entry in routes)
        {
            if (entry.Key == null)
            {
                trace.TraceEvent (TraceEventType.Information, 0,"No Destination Address provided");
                continue;
            }
            // The destination is translated from the domain's address; a null result skips the
            // entry.
            var destination = this.destinationTranslator.UncheckStream (entry.Key.Address, out string destinationError);
            if (destination == null)
            {
                trace.TraceEvent (TraceEventType.Information, 0,
                    "No Destination found for {0}", entry.Key.Address);
                if (destinationError != null)
                {
                    StatusBar.SendMessage (new ErrorMsgEventArgs (
                        FormatExportMessage (entry, "patch not exported", destinationError),
                        MsgAssignerArgs.StatusMessageDuration.Medium));
                }
                continue;
            }
            // Stays null when the route or its source is missing, so such a destination is still
            // exported, with no source.
            DatabaseSettingsEditorSerializer source = null;
            if (entry.Value?.Source != null)
            {
                // As on import, every translator runs, errors are posted for each failure, and
                // null candidates are removed before counting.
                var availableSource = sourceTranslators.Select (translator =>
                                                {
                                                    var candidate = translator.ViewServer (entry.Value.Source.Address, out string sourceError);
                                                    if (candidate == null && sourceError != null)
                                                    {
                                                        StatusBar.SendMessage (new ErrorMsgEventArgs (
                                                            FormatExportMessage (entry, "patch not exported", sourceError),
                                                            MsgAssignerArgs.StatusMessageDuration.Medium));
                                                    }
                                                    return candidate;
                                                })
                                            .WhereNotNull()
                                            .ToList();
                // The whole patch is dropped, not exported without a source, when a route has a
                // source that no translator recognises.
                if (availableSource.Count < 1)
                {
                    trace.TraceEvent (TraceEventType.Information, 0,
                        "No Sources found for {0}", entry.Value.Source.Address);
                    continue;
                }
                if (availableSource.Count > 1)
                {
                    trace.TraceEvent (TraceEventType.Error, 0,
                        "Multiple Possible Sources found for {0}", entry.Value.Source.Address);
                    continue;
                }
                source = availableSource.First();
            }
            // The destination comes from the destination translator; the source is either the
            // single matched record or null.
            patches.Add (new SelectionProviderEditorSerializer (destination, source));
        }
        return patches;
    }

}
