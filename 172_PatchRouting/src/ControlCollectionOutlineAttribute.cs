/*
 * Converts between patch instructions and routing addresses in both directions. RegisterTreeNode
 * turns each instruction's destination and source descriptors into addresses and collects them as
 * route specifications. OpenCondition turns domain and route pairs back into instructions. In both
 * directions the single destination translator resolves the destination first, then every source
 * translator is tried, and exactly one of them must match the source. Problems a translator
 * explains in text go to the status bar, and everything else goes only to the trace source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.StatusBarLib;

namespace PatchRouting
{
    /// <summary>
    /// A class to translate route specifications produced by a network to their destinations
    /// </summary>
    internal class ControlCollectionOutlineAttribute
    {
        #region Definitions

        /// <summary>
        /// Both directions run every translator and reject the patch unless exactly one matches, so
        /// this order does not change which source is chosen. It only changes the order in which
        /// status messages appear.
        /// </summary>
        readonly PluginConverterOutlineAttribute[] sourceTranslators =
        {
            new PaneCollectionOutlineAttribute(),
            new DatabaseAttributeOutlineAttribute(),
            new WindowSetOutlineAttribute(),
        };
        /// <summary>
        /// Resolves destinations in both directions: CopyBuilder goes from descriptor to address,
        /// and AttachWindow goes from address to descriptor.
        /// </summary>
        readonly ContextInvokerOutlineAttribute destinationTranslator = new ConnectionTreeOutlineAttribute();

        private static readonly SeverityTraceSource
            trace =
                new SeverityTraceSource(
                    "Translator");
        #endregion

        #region Helper Functions

        /// <summary>
        /// Builds a user-facing message from up to three parts, each optional. For example,
        /// destination Id "12", Index "L", action "patch not imported" and problem "X not found"
        /// give "Channel 12.L patch not imported: X not found". With a null patch the result is
        /// just "action: problem".
        /// </summary>
        private string DescribePatch(ComponentDictionaryOutlineAttribute patch, string action, string problem)
        {
            StringBuilder exceptionMessage = new StringBuilder();
            if (patch != null)
            {
                exceptionMessage.Append("Channel ");
                exceptionMessage.Append(patch.Destination.Id);
                if (!string.IsNullOrEmpty(patch.Destination.Index))
                {
                    exceptionMessage.Append(".");
                    exceptionMessage.Append(patch.Destination.Index);
                }
            }

            if (!string.IsNullOrEmpty(action))
            {
                if (exceptionMessage.Length > 0) exceptionMessage.Append(" ");
                exceptionMessage.Append(action);
            }

            if (!string.IsNullOrEmpty(problem))
            {
                if (exceptionMessage.Length > 0) exceptionMessage.Append(": ");
                exceptionMessage.Append(problem);
            }

            return exceptionMessage.ToString();
        }

        /// <summary>
        /// The message holds only the action and the problem joined by ": ", for example "patch not
        /// exported: X not found". Nothing from the route is written into it.
        /// </summary>
        private string DescribeRoute(KeyValuePair<Domain, Route> route, string action, string problem)
        {
            StringBuilder exceptionMessage = new StringBuilder();

            if (!string.IsNullOrEmpty(action))
            {
                if (exceptionMessage.Length > 0) exceptionMessage.Append(" ");
                exceptionMessage.Append(action);
            }

            if (!string.IsNullOrEmpty(problem))
            {
                if (exceptionMessage.Length > 0) exceptionMessage.Append(": ");
                exceptionMessage.Append(problem);
            }

            return exceptionMessage.ToString();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Given a collection of patching instructions, generates the equivalent route specifications
        /// </summary>
        /// <param name="patchInstructions">The instructions to convert</param>
        public List<SolutionSiteOutlineAttribute> RegisterTreeNode(IEnumerable<ComponentDictionaryOutlineAttribute> patchInstructions)
        {
            // Collects source-to-destination pairs through ReplacePage, and its
            // RouteSpecifications are returned once every instruction has been processed.
            EditorFactoryOutlineAttribute patches = new EditorFactoryOutlineAttribute();

            foreach (ComponentDictionaryOutlineAttribute patch in patchInstructions)
            {
                Address? destination = destinationTranslator.CopyBuilder(patch.Destination, out string destinationFindProblem);

                // A missing or fully masked destination drops the patch. The status bar is told
                // only when the translator supplied a problem text, otherwise the drop appears
                // only in the trace.
                if (destination == null || destination.Value.IsFullyMasked)
                {
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "No Destination found for {0}",
                        patch.Destination);

                    if (destinationFindProblem != null)
                        StatusBar
                            .SendMessage(
                                new ErrorMsgEventArgs(
                                    DescribePatch(patch,
                                       "patch not imported",
                                    destinationFindProblem)));

                    continue;
                }
                // A source Id of "none", in any letter case, patches the destination from
                // Address.FullyMasked. This check comes before the completeness check below, so
                // such a patch needs no source Name. A null Id gives null here and does not match.
                if ("none".Equals(patch.Source.Id?.ToLower()))
                {
                    patches.ReplacePage(Address.FullyMasked, destination.Value);
                    continue;
                }
                // Any other source needs both a Name and an Id, or the patch is reported and
                // skipped.
                if (string.IsNullOrEmpty(patch.Source.Name) || string.IsNullOrEmpty(patch.Source.Id))
                {
                    StatusBar.SendMessage(
                        new ErrorMsgEventArgs(
                            DescribePatch(patch,
                               "patch not imported",
                            "incomplete data")));
                    continue;
                }

                // ToList forces every translator to run, so each one that fails with a problem
                // text posts its own status message, even when another translator succeeds.
                List<Address?> sources =
                    sourceTranslators.Select(so =>
                    {
                        Address? found = so.BuildMethod(patch.Source, out string sourceFindProblem);
                        if (!found.HasValue && sourceFindProblem != null)
                            StatusBar.SendMessage(
                                new ErrorMsgEventArgs(
                                    DescribePatch(patch,
                                        "patch not imported",
                                        sourceFindProblem)));
                        return found;
                    }).Where(o => o.HasValue).ToList();
                Address? source = sources.FirstOrDefault();

                // No translator matched. Skipping here is only traced, because any explanation was
                // already sent to the status bar above.
                if (!source.HasValue)
                {
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "No Sources found for {0}",
                        patch.Source);
                    continue;
                }

                // More than one match makes the source ambiguous, so the patch is dropped instead
                // of taking the first match.
                if (sources.Count != 1)
                {
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Multiple Possible Sources found for {0}",
                        patch.Source);
                    continue;
                }

                patches.ReplacePage(source.Value, destination.Value);
            }

            // Patches that were skipped add nothing, so the result can be shorter than the input
            // or empty.
            return patches.RouteSpecifications;
        }

        /// <summary>
        /// Does the reverse of RegisterTreeNode: each domain is paired with its route, and a patch
        /// instruction is produced per domain. Unresolvable entries are skipped, so the output can
        /// be shorter than the input.
        /// </summary>
        public IEnumerable<ComponentDictionaryOutlineAttribute>  OpenCondition(
            IEnumerable<KeyValuePair<Domain, Route>> patchRoutes)
        {
            List<ComponentDictionaryOutlineAttribute> patchCollection = new List<ComponentDictionaryOutlineAttribute>();

            foreach (KeyValuePair<Domain, Route> kvp in patchRoutes)
            {
                // A null domain has no address to translate, so the entry is skipped.
                if (kvp.Key == null)
                {
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "No Destination Address provided");
                    continue;
                }
                // Destination lookup uses the domain's own address, not anything from the route.
                ControlSetOutlineAttribute destination = destinationTranslator.AttachWindow(kvp.Key.Address, out string destinationFindProblem);
                if (destination == null)
                {
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "No Destination found for {0}",
                        kvp.Key.Address);

                    if (destinationFindProblem != null)
                        StatusBar
                            .SendMessage(
                                new ErrorMsgEventArgs(
                                    DescribeRoute(kvp,
                                        "patch not exported",
                                        destinationFindProblem)));

                    continue;
                }

                PartitionInfoOutlineAttribute source = null;

                // When the route or its source is null, the instruction is still added with a null
                // source, so unpatched destinations are exported too.
                if (kvp.Value?.Source != null)
                {
                    List<PartitionInfoOutlineAttribute> sources =
                        sourceTranslators.Select(so =>
                        {
                            PartitionInfoOutlineAttribute found =
                                so.ResolveOutline(kvp.Value.Source.Address, out string sourceFindProblem);
                            if (found == null && sourceFindProblem != null)
                                StatusBar.SendMessage(
                                    new ErrorMsgEventArgs(
                                        DescribeRoute(kvp,
                                            "patch not exported",
                                            sourceFindProblem)));
                            return found;
                        }).WhereNotNull().ToList();
                    // As in RegisterTreeNode, the source must resolve through exactly one
                    // translator, otherwise the whole entry is skipped.
                    if (sources.Count < 1)
                    {
                        trace.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "No Sources found for {0}",
                            kvp.Value.Source.Address);
                        continue;
                    }

                    if (sources.Count > 1)
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Multiple Possible Sources found for {0}",
                            kvp.Value.Source.Address);
                        continue;
                    }

                    source = sources.First();
                }
                // At this point source is the single match, or null when the route has no source.
                patchCollection.Add(new ComponentDictionaryOutlineAttribute(destination, source));
            }

            return patchCollection;
        }

        #endregion
    }
}
