/*
 * Converts in both directions between patch records read from or written to a file and routing
 * specifications, using one destination translator and three source translators. On import,
 * DisposeGroup resolves each record's destination address. For a source Id of "none" it routes the
 * fully masked address there; otherwise it asks every source translator for a source address and
 * keeps the patch only when exactly one answers. On export, QuoteActivity does the reverse for
 * each domain and route pair. Unresolvable records are skipped rather than aborting the run;
 * translator error texts go to the status bar and other failures are only traced.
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
    /// <summary>
    /// helper class to convert the Cicero style Channel object into Falcon style Channel and IO parts
    /// </summary>
    internal class PartitionOptionsDriveConverter
    {
        private readonly StoreOptionsDriveConverter _destinationTranslator;
        private readonly PackageDesignerDriveConverter[] _sourceTranslators;

        public PartitionOptionsDriveConverter()
        {
            _destinationTranslator = new DeploymentProviderDriveConverter();
            // Order here does not pick a winner: every translator is asked and the result must be
            // unique, so their accepted types and addresses must not overlap.
            _sourceTranslators = new PackageDesignerDriveConverter[]
                {
                    new PluginTokenDriveConverter(),
                    new ActivatorSerializerDriveConverter(),
                    new MenuScopeDriveConverter()
                };
        }

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("Translator");

        /// <summary>
        /// Builds "Channel &lt;id&gt;[.&lt;index&gt;] &lt;prefix&gt;: &lt;infix&gt;", dropping
        /// parts that are null or empty. For example, Id 5, Index 2, prefix "patch not imported"
        /// and infix "incomplete data" give "Channel 5.2 patch not imported: incomplete data".
        /// </summary>
        private string FormatImportMessage(FileHelperDriveConverter p, string prefix, string infix)
        {
            var builder = new StringBuilder();

            if (p != null)
            {
                builder.Append("Channel ");
                builder.Append(p.Destination.Id);
                if (!string.IsNullOrEmpty(p.Destination.Index))
                {
                    builder.Append(".");
                    builder.Append(p.Destination.Index);
                }
            }

            if (!string.IsNullOrEmpty(prefix))
            {
                if (builder.Length > 0)
                    builder.Append(" ");
                builder.Append(prefix);
            }

            if (!string.IsNullOrEmpty(infix))
            {
                if (builder.Length > 0)
                    builder.Append(": ");
                builder.Append(infix);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gives "&lt;prefix&gt;: &lt;message&gt;"; either part is dropped when null or empty, and
        /// the separator is added only when text precedes it.
        /// </summary>
        private string FormatExportMessage(KeyValuePair<Domain, Route> route, string prefix, string message)
        {
            var builder = new StringBuilder();

            if (!string.IsNullOrEmpty(prefix))
            {
                if (builder.Length > 0)
                    builder.Append(" ");
                builder.Append(prefix);
            }

            if (!string.IsNullOrEmpty(message))
            {
                if (builder.Length > 0)
                    builder.Append(": ");
                builder.Append(message);
            }

            return builder.ToString();
        }

        /// <summary>
        /// converts Cicero style Channel objects to Falcon style Channel and IO
        /// </summary>
        /// <param name="patchRecords">Cicero Channel objects to convert</param>
        /// <returns></returns>
        public List<WindowQueueDriveConverter> DisposeGroup(IEnumerable<FileHelperDriveConverter> patchRecords)
        {
            // create autonegotiable Patch Between A and B
            var patchBuilder = new SolutionListDriveConverter();

            foreach (var patchRec in patchRecords)
            {
                var record = patchRec;
                
                // Find destination address
                string errMsg;
                var destAddress = _destinationTranslator.SortVector(record.Destination, out errMsg);
                // A null or fully masked destination drops the record; a status bar message
                // appears only when the translator supplied an error text.
                if (!destAddress.HasValue || destAddress.Value.IsFullyMasked)
                {
                    Logger.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", record.Destination);
                    if(errMsg != null)
                        StatusBar.SendMessage(new ErrorMsgEventArgs(FormatImportMessage(record, "patch not imported", errMsg), MsgAssignerArgs.StatusMessageDuration.Long));
                    continue;   // stop import of this patch
                }

                // A source Id of "none", in any letter case, adds a command from the fully masked
                // address to the destination instead of looking up a source.
                if (record.Source.Id != null && record.Source.Id.ToLower().Equals("none"))
                {
                    patchBuilder.AddCommand(Address.FullyMasked, destAddress.Value);
                    continue;
                }
                else if (string.IsNullOrEmpty(record.Source.Name) || string.IsNullOrEmpty(record.Source.Id))
                {
                    StatusBar.SendMessage(new ErrorMsgEventArgs(FormatImportMessage(record, "patch not imported", "incomplete data"), MsgAssignerArgs.StatusMessageDuration.Long));
                    continue;
                }

                // Find source Address
                var possibleSources = _sourceTranslators.Select(c =>
                                {
                                    string sourceErr;
                                    var address = c.BatchBuildEmulator(record.Source, out sourceErr);
                                    if (!address.HasValue && sourceErr != null)
                                        StatusBar.SendMessage(new ErrorMsgEventArgs(FormatImportMessage(record, "patch not imported", sourceErr), MsgAssignerArgs.StatusMessageDuration.Long));
                                    return address;
                                })
                                .Where(i => i.HasValue)
                                .ToList();
                // The list holds only addresses with values, so it is empty, and this gives null,
                // exactly when no translator matched.
                var sourceAddress = possibleSources.FirstOrDefault();
                if (!sourceAddress.HasValue)
                {
                    Logger.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", record.Source);
                    continue; // stop import of this patch
                }
                // With a single source found, the count is 1 and the patch proceeds; two or more
                // matches are traced and the record is skipped.
                if (possibleSources.Count != 1)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", record.Source);
                    continue; // stop import of this patch
                }

                // Connect devices autonegotiable
                patchBuilder.AddCommand(sourceAddress.Value, destAddress.Value);
            }

            return patchBuilder.RouteSpecifications;
        }

        /// <summary>
        /// converts Falcon style Channel and IO objects to Cicero style Channel objects
        /// </summary>
        /// <param name="patchEntryIter">Falcon objects to convert</param>
        /// <returns></returns>
        public IEnumerable<FileHelperDriveConverter> QuoteActivity(IEnumerable<KeyValuePair<Domain, Route>> patchEntryIter)
        {
            var patchRecords = new List<FileHelperDriveConverter>();
            foreach (var patchEntry in patchEntryIter)
            {
                var route = patchEntry;
                // A null domain key is traced and that pair is skipped.
                if(ReferenceEquals(route.Key, null))
                    Logger.TraceEvent(TraceEventType.Information, 0, "No Destination Address provided");
                else
                {
                    // Find destination address
                    string errMsg;
                    // Only channel-subhost addresses produce a destination; any other key ends
                    // this pair here.
                    var destination = _destinationTranslator.CleanAspect(route.Key.Address, out errMsg);
                    if (ReferenceEquals(destination, null))
                    {
                        Logger.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", route.Key.Address);
                        if(errMsg != null)
                            StatusBar.SendMessage(new ErrorMsgEventArgs(FormatExportMessage(route, "patch not exported", errMsg), MsgAssignerArgs.StatusMessageDuration.Long));
                        continue;
                    }
                
                    // Find source address
                    BookmarkDictionaryDriveConverter source = null;
                    // With no route or no route source, source stays null and the record is still
                    // written, with empty source columns.
                    if (!ReferenceEquals(route.Value, null) && !ReferenceEquals(route.Value.Source, null))
                    {
                        // Same uniqueness rule as on import: zero or several translators answering
                        // skips the record, so only one match exports a source.
                        var possibleSources = _sourceTranslators.Select((i) =>
                                        {
                                            string sourceErr;
                                            var found = i.DisposeStream(route.Value.Source.Address, out sourceErr);
                                            if (found == null && sourceErr != null)
                                                StatusBar.SendMessage(new ErrorMsgEventArgs(FormatExportMessage(route, "patch not exported", sourceErr), MsgAssignerArgs.StatusMessageDuration.Long));
                                            return found;
                                        })
                                        .WhereNotNull()
                                        .ToList();
                        if (possibleSources.Count < 1)
                        {
                            Logger.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", route.Value.Source.Address);
                            continue;
                        }
                        if (possibleSources.Count > 1)
                        {
                            Logger.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", route.Value.Source.Address);
                            continue;
                        }
                        source = possibleSources.First();
                    }

                    patchRecords.Add(new FileHelperDriveConverter(destination, source));
                }
                
            }
            return patchRecords;
        }
    }
}
