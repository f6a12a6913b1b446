/*
 * Turns domain selections into routing query results and builds a grid of routing controls with
 * destination labels. Three resolver classes implement CopyBookmarkAndTestStream: two take a fixed
 * domain list and proceed only when the last domain holds a routable result, and one needs exactly
 * two selected domains from a ToolboxConverterRegistryTree. DirectoryLayoutRegistryTree turns
 * grouped domains into one row of controls per group. It binds each destination label to the same
 * position in every row and then raises reasonIDAndcancelInitialized. DisposeTemplateAndTestStream
 * must run before anything that reads QueryResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PRIRORA.UtilsLib;
using PRIRORA.Routing.Remote.Querying;
using System.Collections;


namespace Routing.ViewModels
{
    class PackageDesignerRegistryTree : OutlineContextStubLoader, ReferenceResolverRegistryTree
    {
        readonly IEnumerable<ToolboxDictionaryRegistryTree> domains;

        public PackageDesignerRegistryTree(IEnumerable<ToolboxDictionaryRegistryTree> domains)
        {
            this.domains = domains;
        }

        public IEnumerable<RoutingQueryResult> CopyBookmarkAndTestStream(DriveSerializerRegistryTree options)
        {
            // ToArray takes one snapshot, so the length check, the last-item lookup and
            // ProcessNetwork all see the same items, even when domains is a lazy query.
            ToolboxDictionaryRegistryTree[] items = domains.ToArray();
            if (items.Length == 0)
                return Enumerable.Empty<RoutingQueryResult>();

            // Only the last domain is checked, and a first result flagged SubjectIsRoutable must
            // exist there or nothing is routed; the whole array, not this result, goes to
            // ProcessNetwork.
            RoutingQueryResult routable = items[items.Length - 1].WrappedQueryResults.FirstOrDefault(result => result.SubjectIsRoutable);
            if (routable == null)
                return Enumerable.Empty<RoutingQueryResult>();

            IEnumerable<RoutingQueryResult> results = GroupFactoryRegistryTree.ProcessNetwork(items);

            return results;
        }
    }

    public class DirectoryLayoutRegistryTree : ToolboxConverterRegistryTree
    {
        /// <summary>
        /// Backing delegate for reasonIDAndcancelInitialized, changed only through the accessors
        /// below and read by OnDestinationLabelsChanged.
        /// </summary>
        EventHandler changedHandler;

        ObservableCollection<ObservableCollection<ControlAttributeRegistryTree>> queryResults;

        public ObservableCollection<ObservableCollection<ControlAttributeRegistryTree>> QueryResults
        {
            get { return queryResults; }
            set { queryResults = value; }
        }

        ObservableCollection<AssistantDesignerRegistryTree> destinationLabels;

        public ObservableCollection<AssistantDesignerRegistryTree> DestinationLabels
        {
            get { return destinationLabels; }
            set { destinationLabels = value; }
        }

        public event EventHandler reasonIDAndcancelInitialized
        {
            add
            {
                // Lock-free add: combine with the delegate last read and publish only if the field
                // still holds it; if another thread changed it, CompareExchange returns the newer
                // value and the loop retries, so no subscription is lost.
                EventHandler current = changedHandler;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref changedHandler, combined, previous);
                } while (current != previous);
            }
            remove
            {
                // Same retry loop as add; removing a handler that is not subscribed leaves the
                // delegate unchanged.
                EventHandler current = changedHandler;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler reduced = (EventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref changedHandler, reduced, previous);
                } while (current != previous);
            }
        }

        void OnDestinationLabelsChanged()
        {
            // Copying the field first means a concurrent remove cannot null it between the check
            // and the call.
            EventHandler handler = changedHandler;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        void BuildQueryResults(IEnumerable<ObservableCollection<ToolboxDictionaryRegistryTree>> groups)
        {
            // Replaces the whole grid with one row per group, in group order. Each row keeps only
            // the domains without child domains from what InsertPane yields for the ChildDomains
            // selector, each wrapped as a control.
            QueryResults = new ObservableCollection<ObservableCollection<ControlAttributeRegistryTree>>();

            foreach (ObservableCollection<ToolboxDictionaryRegistryTree> group in groups)
            {
                QueryResults.Add(new ObservableCollection<ControlAttributeRegistryTree>(group.InsertPane(domain => domain.ChildDomains).Where(domain => !domain.ChildDomains.Any()).Select(domain => new ControlAttributeRegistryTree(domain))));
            }
        }

        void BuildDestinationLabels(ObservableCollection<ToolboxDictionaryRegistryTree> domains)
        {
            // A domain counts as IO by the Address of its first wrapped result; the number of IO
            // domains decides which nested level supplies the label names.
            ObservableCollection<ToolboxDictionaryRegistryTree> ioDomains = new ObservableCollection<ToolboxDictionaryRegistryTree>(domains.InsertPane(domain => domain.ChildDomains).Where(domain => domain.WrappedQueryResults.First().Address.IsIO));

            // The null result of ShowPackageAndTestStream makes this constructor throw
            // ArgumentNullException, so a nested level whose size matches the IO domain count is
            // required.
            ObservableCollection<string> names = new ObservableCollection<string>(ShowPackageAndTestStream(domains.First().WrappedQueryResults.First(), ioDomains));

            ObservableCollection<string> labels = names;

            // Only the first row drives label allocation; QueryResults must already be built, as
            // DisposeTemplateAndTestStream ensures.
            ObservableCollection<ControlAttributeRegistryTree> firstRow = QueryResults.First();

            // Label i is bound to position i of every row, so each row needs at least as many
            // controls as there are allocated labels.
            DestinationLabels = new ObservableCollection<AssistantDesignerRegistryTree>(DirectoryLayoutRegistryTree.AllocateFileAndTestStream(labels, new ObservableCollection<ToolboxDictionaryRegistryTree>(firstRow.Select(control => control.RoutingQueryResult))).Select((label, index) => CreateDestinationLabel(label, index)));

            // Raised after DestinationLabels is replaced, so handlers see the new labels.
            OnDestinationLabelsChanged();
        }

        /// <summary>
        /// Assigns names to domains in order. A name index advances for each nested domain after
        /// the first labelled entry, and for each change of slot among leaf domains; an index past
        /// the end of labels throws ArgumentOutOfRangeException.
        /// </summary>
        public static ObservableCollection<string> AllocateFileAndTestStream(ObservableCollection<string> labels, ObservableCollection<ToolboxDictionaryRegistryTree> domains)
        {
            // If every domain's first result has nested results, labels come back unchanged;
            // otherwise one entry per domain is built.
            if (domains.Select(domain => domain.WrappedQueryResults.First()).Any(first => !first.HasAnyNested))
            {
                ushort slot = 0;

                ObservableCollection<string> labelled = new ObservableCollection<string>();
                int index = 0;
                foreach (ToolboxDictionaryRegistryTree domain in domains)
                {
                    if (domain.WrappedQueryResults.First().HasAnyNested)
                        labelled.Add(labels[index != 0 || labelled.Any() ? ++index : index]);

                    else
                    {
                        // Slot 0 means no leaf has been seen yet, so the first leaf's slot becomes
                        // the reference; it advances the label index only past a label already
                        // taken by a nested item.
                        if (slot == 0)
                        {
                            slot = domain.LeastNestedWrappedQueryResult.Address.Slot;
                            if (labelled.Any()) ++index;
                        }

                        // Leaves sharing a slot share a label name, and a slot change advances it.
                        // With labels [L0, L1] and leaves A and B in slot 3, then C in slot 4, the
                        // output is "L0 A", "L0 B", "L1 C".
                        labelled.Add(labels[!slot.Equals(domain.LeastNestedWrappedQueryResult.Address.Slot) ? ++index : index] + " " + domain.Label);
                        slot = domain.LeastNestedWrappedQueryResult.Address.Slot;
                    }
                }
                return labelled;
            }

            return labels;
        }

        public static IEnumerable<string> ShowPackageAndTestStream<T>(RoutingQueryResult result, IEnumerable<T> items)
        {
            T[] array = items as T[] ?? items.ToArray();
            // Walks down through the first nested result until a level has exactly as many entries
            // as items. For example, with 4 items and a root whose single child has 4 nested
            // results, the 4 names are returned. With no items, it stops at the first result
            // without nested entries and yields an empty sequence.
            while (result.Nested.Count != array.Length)
            {
                if (result.Nested.Any())
                    result = result.Nested.First();

                else
                    return null;
            }
            // Lazy: display names are read when the caller enumerates.
            return result.Nested.Select(nested => nested.DisplayName);
        }

        internal override void QuoteDiskAndTestStream()
        {
            
        }

        internal override void SelectMenuAndTestStream()
        {
            
        }

        internal override void DisposeTemplateAndTestStream(ObservableCollection<ObservableCollection<ToolboxDictionaryRegistryTree>> groups)
        {
            // Order matters: BuildDestinationLabels reads QueryResults, which this call creates;
            // groups must be non-empty because its first group supplies the labels.
            BuildQueryResults(groups);
            BuildDestinationLabels(groups.First());
        }

        public void RemoveAddinAndTestStream()
        {
            ProcessSolutionAndTestStream();
        }

        /// <summary>
        /// Clears IsChangeRequested on every control of every row; QueryResults must have been
        /// built first, or the loop throws NullReferenceException.
        /// </summary>
        internal override void ProcessSolutionAndTestStream()
        {
            foreach (ObservableCollection<ControlAttributeRegistryTree> row in QueryResults)
            {
                foreach (ControlAttributeRegistryTree control in row)
                {
                    control.IsChangeRequested = false;
                }
            }
        }

        internal override void RemoveClientAndTestStream(object sender, EventArgs e)
        {
            
        }


        AssistantDesignerRegistryTree CreateDestinationLabel(string label, int index)
        {
            // Collects the control at position index from each row, in row order; a shorter row
            // throws ArgumentOutOfRangeException.
            return new AssistantDesignerRegistryTree(label, QueryResults.Select(row => row[index]).ToArray());
        }
    }

    public class QueueDesignerRegistryTree : OutlineContextStubLoader, ReferenceResolverRegistryTree
    {
        /// <summary>
        /// Supplies the last selection and the range selector; it is set to null on dispose, after
        /// which CopyBookmarkAndTestStream cannot run.
        /// </summary>
        ToolboxConverterRegistryTree selectionSource;

        public QueueDesignerRegistryTree(ToolboxConverterRegistryTree selectionSource)
        {
            this.selectionSource = selectionSource;
        }

        public IEnumerable<RoutingQueryResult> CopyBookmarkAndTestStream(DriveSerializerRegistryTree options)
        {
            // Snapshot of the selection, so the count and ListMemory work on the same list.
            List<ToolboxDictionaryRegistryTree> selection = selectionSource.LastSelectedList.ToList();
            List<ToolboxDictionaryRegistryTree> selected = selection;

            // Routing needs exactly two selected domains; zero, one or more than two yield no
            // results.
            if (selected.Count(domain => domain.IsSelected) != 2)
                return Enumerable.Empty<RoutingQueryResult>();

            IEnumerable<ToolboxDictionaryRegistryTree> range = GroupFactoryRegistryTree.ListMemory(selection);

            // When routing acts on children, each domain in the range is replaced by its child
            // named like the selected child of the first domain in the range.
            if (selectionSource.RangeSelector.RoutingActsOnChildren)
            {
                range = SelectMatchingChildren(range);
            }

            return GroupFactoryRegistryTree.SplitStub(range);
        }

        IEnumerable<ToolboxDictionaryRegistryTree> SelectMatchingChildren(IEnumerable<ToolboxDictionaryRegistryTree> domains)
        {
            ToolboxDictionaryRegistryTree selectedChild = selectionSource.RangeSelector.SelectedChildOfFirstInRange;
            if (selectedChild == null)
                return Enumerable.Empty<ToolboxDictionaryRegistryTree>();

            // Domains with null ChildDomains are skipped, and a domain without a matching child
            // contributes null to the sequence given to TestStream. The name match runs only when
            // that sequence is enumerated.
            return ProcessEventArgsStubLoader.TestStream(domains.Where(domain => domain.ChildDomains != null).Select(domain => domain.ChildDomains.FirstOrDefault(child => child.Name == selectedChild.Name)));
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    selectionSource = null;
                }
            }
            finally
            {
                // Runs in finally, so the base cleanup happens even if releasing the field throws.
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Option flags passed as the options argument of CopyBookmarkAndTestStream.
    /// </summary>
    public class DriveSerializerRegistryTree
    {
        bool exhaustive;

        public bool Exhaustive
        {
            get { return exhaustive; }
            set { exhaustive = value; }
        }

        bool routable;

        public bool Routable
        {
            get { return routable; }
            set { routable = value; }
        }
    }

    public class ComponentCollectionRegistryTree : OutlineContextStubLoader, ReferenceResolverRegistryTree
    {
        IEnumerable<ToolboxDictionaryRegistryTree> domains;

        public ComponentCollectionRegistryTree(IEnumerable<ToolboxDictionaryRegistryTree> domains)
        {
            this.domains = domains;
        }

        public IEnumerable<RoutingQueryResult> CopyBookmarkAndTestStream(DriveSerializerRegistryTree options)
        {
            ToolboxDictionaryRegistryTree[] items = domains.ToArray();
            if (items.Length == 0)
                return Enumerable.Empty<RoutingQueryResult>();

            // Same routable gate as PackageDesignerRegistryTree; here the found result also marks
            // where the exhaustive range starts.
            RoutingQueryResult routable = items[items.Length - 1].WrappedQueryResults.FirstOrDefault(result => result.SubjectIsRoutable);
            if (routable == null)
                return Enumerable.Empty<RoutingQueryResult>();

            // Materialized so PickExhaustiveRangeStartingFrom works on a fixed array.
            RoutingQueryResult[] routingQueryResults = GroupFactoryRegistryTree.DisposeDirectory(items).ToArray();

            return routingQueryResults.PickExhaustiveRangeStartingFrom(routable);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // After disposal, domains is null, so CopyBookmarkAndTestStream throws
                    // NullReferenceException at ToArray.
                    domains = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
