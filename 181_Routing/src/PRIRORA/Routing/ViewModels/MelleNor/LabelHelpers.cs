namespace PRIRORA.Routing.ViewModels.MelleNor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using SolraLor;
    using Remote;
    using Remote.Querying;
    using Severity;
    using UtilsLib;

    /// <summary>
    /// Builds routing-editor port labels by appending the component names found by routing queries.
    /// </summary>
    public static class LabelHelpers
    {
        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource(
                nameof(LabelHelpers),
                SourceLevels.Warning);

        /// <summary>
        /// Attaches components to display labels.
        /// </summary>
        /// <param name="ioLabels"> The io labels. </param>
        /// <param name="queryResults"> The query results. </param>
        /// <returns>
        /// The labels with their components.
        /// </returns>
        public static ObservableCollection<string> AttachComponentsToDisplayLabels(
            IEnumerable<string> ioLabels,
            IEnumerable<RoutingQueryResultViewModel> queryResults)
        {
            PriroraAssert.Assert(ioLabels != null);
            PriroraAssert.Assert(queryResults != null);

            string[] labels = ioLabels.ToArray();
            RoutingQueryResultViewModel[] results = queryResults.ToArray();

            // Equal counts mean one label per port already, so no grouping is done and the labels
            // are returned as given.
            if (labels.Length == results.Length)
            {
                return new ObservableCollection<string>(labels);
            }

            // Null results are only rejected after the equal-count shortcut, so that path accepts
            // them.
            PriroraAssert.Assert(results.All(result => result != null));

            /* Determine whether all components belong to the same device */
            bool singleDevice = AllOnSameDevice(
                results.Select(result => result.LeastNestedWrappedQueryResult.GetAddress()));

            /* Attach components to the corresponding display labels */
            Tuple<ushort, IEnumerable<string>>[] componentsPerDevice = results
                .GroupBy(result => !singleDevice
                    ? result.LeastNestedWrappedQueryResult.GetAddress().Slot
                    : result.LeastNestedWrappedQueryResult.GetAddress().IO)
                .Select(group => new Tuple<ushort, IEnumerable<string>>(
                    group.Key,
                    group.Select(result => result.Label)))
                .ToArray();

            return CombineLabels(labels, componentsPerDevice);
        }

        /// <summary>
        /// Attaches components to display labels.
        /// </summary>
        public static ObservableCollection<string> AttachComponentsToDisplayLabels(
            IEnumerable<Address> sourceAddresses,
            IEnumerable<string> labels,
            IEnumerable<RoutingQueryResultViewModel> routingQueryResults)
        {
            PriroraAssert.Assert(sourceAddresses != null);
            PriroraAssert.Assert(labels != null);
            PriroraAssert.Assert(routingQueryResults != null);

            RoutingQueryResultViewModel[] queryResults = routingQueryResults.ToArray();
            Address[] addresses = sourceAddresses.ToArray();
            string[] displayLabels = labels.ToArray();

            // Same shortcut as the other overload: one label per address means nothing to group.
            if (addresses.Length == displayLabels.Length)
            {
                return new ObservableCollection<string>(displayLabels);
            }

            /* Determine whether all components belong to the same device */
            bool singleDevice = AllOnSameDevice(addresses);

            /* Attach the components */
            Tuple<ushort, IEnumerable<string>>[] componentsPerDevice = addresses
                .GroupBy(address => !singleDevice ? address.Slot : address.IO)
                .Select(group => new Tuple<ushort, IEnumerable<string>>(
                    group.Key,
                    labels = group.Select(address => GetComponentName(address, queryResults))))
                .ToArray();

            return CombineLabels(displayLabels, componentsPerDevice);
        }

        /// <summary>
        /// Determine whether all components belong to the same device.
        /// </summary>
        /// <param name="addresses">
        /// The io label addresses.
        /// </param>
        /// <returns>
        /// The result of  the comparison, <c>true</c> if all components
        /// belong to same device, <c>false</c> otherwise.
        /// </returns>
        private static bool AllOnSameDevice(IEnumerable<Address> addresses)
        {
            // An empty sequence gives a count of zero, so it counts as not on one device and
            // grouping falls back to slot.
            return addresses
                .Select(address => address.Slot)
                .Distinct()
                .Count() == 1;
        }

        /// <summary>
        /// Attaches the component with the corresponding address.
        /// </summary>
        /// <param name="address">
        /// The address of the io label component.
        /// </param>
        /// <param name="queryResults">
        /// The queries.
        /// </param>
        /// <returns>
        /// The associated component displayed "name".
        /// </returns>
        private static string GetComponentName(Address address, IEnumerable<RoutingQueryResultViewModel> queryResults)
        {
            // Only the first wrapped result of each query is compared, and First throws if a query
            // has none; the first match wins on duplicates, and no match yields null.
            return queryResults
                .Select(result => result.WrappedQueryResults.First())
                .FirstOrDefault(result => result.GetAddress().Equals(address))?
                .DisplayName;
        }

        private static ObservableCollection<string> CombineLabels(
            string[] labels,
            Tuple<ushort, IEnumerable<string>>[] componentsPerDevice)
        {
            // Label count must equal group count; otherwise the labels come back unchanged (no
            // slash replacement) and only a warning is traced.
            if (labels.Length != componentsPerDevice.Length)
            {
                Tracer.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Label parameters do not match.");
                return new ObservableCollection<string>(labels);
            }

            var labelComponents = new List<string>();
            var index = 0;
            foreach (var deviceComponents in componentsPerDevice)
            {
                foreach (string component in deviceComponents.Item2)
                {
                    // When no component was found, so as let the component
                    // displayed as to its origin.
                    if (component == null)
                    {
                        labelComponents.Add(labels[index]);
                        continue;
                    }

                    string intermediateLabel = labels[index];
                    // When the component name equals the label, the label is kept alone instead of
                    // being repeated, e.g. "In1" with "In1" stays "In1", while "In1" with "Mic"
                    // becomes "In1 Mic".
                    bool checkUniqueness = !intermediateLabel.Equals(component);
                    labelComponents.Add(
                        checkUniqueness ? new StringBuilder(intermediateLabel).Append(" ").Append(component).ToString() : intermediateLabel);
                }

                // The index advances once per group, not per component, so every component in a
                // group gets the same base label; labels[i] pairs with the i-th group in
                // first-seen order.
                ++index;
            }

            // Slashes become '|' only on the combined path; the early returns leave slashes in
            // place.
            return new ObservableCollection<string>(labelComponents.Select(label => label.Replace('/', '|')));
        }
    }
}
