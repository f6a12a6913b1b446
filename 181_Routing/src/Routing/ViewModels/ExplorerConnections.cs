using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.DisplayUtils.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace Routing.ViewModels
{
    public partial class ActionLayoutRegistryTree : PluginServiceRegistryTree<IRoutesQueryService>
    {
        #region TRACE
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("RoutedDomainsQueryViewModel", true);

        protected override TraceSource Trace
        {
            get { return s_trace; }
        }
        #endregion

        #region Empty collections
        private static readonly ReadOnlyObservableCollection<ToolboxDictionaryRegistryTree> s_emptyDomainsCollection = ProcessEventArgsStubLoader.NavigateSolution(Enumerable.Empty<ToolboxDictionaryRegistryTree>());

        private static readonly ReadOnlyObservableCollection<string> s_emptyStringsCollection = ProcessEventArgsStubLoader.NavigateSolution(Enumerable.Empty<string>());
        #endregion

        #region P queryResults
        /// <summary>
        /// It starts with the shared empty collection, so bindings can enumerate it before any
        /// query completes.
        /// </summary>
        private ReadOnlyObservableCollection<ToolboxDictionaryRegistryTree> resultsTree = s_emptyDomainsCollection;

        public ReadOnlyObservableCollection<ToolboxDictionaryRegistryTree> ResultsTree
        {
            get { return resultsTree; }
            private set
            {
                resultsTree = value;
                UncheckReferenceAndTestStream();
            }
        }
        #endregion

        #region P queryResultStrings
        private ReadOnlyObservableCollection<string> resultsStrings = s_emptyStringsCollection;

        public ReadOnlyObservableCollection<string> ResultsStrings
        {
            get { return resultsStrings; }
            set
            {
                resultsStrings = value;
                UncheckReferenceAndTestStream();
            }
        }
        #endregion

        protected override void TestCommand()
        {
            base.TestCommand();
            // After the base command runs, the shown results are hidden through
            // HideToolboxAndTestStream.
            HideToolboxAndTestStream();
        }

        public void DeleteToolboxAndTestStream(ToolboxDictionaryRegistryTree urlList)
        {
            // Results are cleared even when the request is rejected below, so a null node, a node
            // with no results or IoStyle.None leaves empty views.
            PrintCommandAndTestStream(); // Clear old strings
            if (urlList == null) return;
            var queryResult = urlList.MostNestedWrappedQueryResult;
            if (queryResult == null) return;
            var ioStyle = queryResult.IoStyle;
            if (ioStyle == IoStyle.None) return;
            var subject = new AddressedSubject(queryResult.Address);
            // The query targets only the leaf address of the node. The trailing 0 is passed
            // through unchanged.
            base.DeleteToolboxAndTestStream(new SubjectCollection(subject, ioStyle, 0));
        }

        protected override void NavigateStub(SubjectCollection urlList, SubjectAndQueryResults[] cancelInitialized)
        {
            // Old results are cleared first, so a null result array leaves both views empty rather
            // than showing stale data.
            PrintCommandAndTestStream();
            if (cancelInitialized != null)
            {
                // Top-level nodes are built with wrapping off, so each result's nested results
                // appear as separate child nodes instead of being collapsed into one.
                ResultsTree = ProcessEventArgsStubLoader.NavigateSolution(GroupFactoryRegistryTree.HideMethod(cancelInitialized.SelectMany(GetQueryResults), false));
                ResultsStrings = ProcessEventArgsStubLoader.NavigateSolution(cancelInitialized.SelectMany(FormatQueryResults));
            }
        }

        protected override void EnableServer(SubjectAndQueryResults[] urlList) {}
        protected override void BuildDatabase(SubjectAndQueryResults[] urlList) {}

        public void PrintCommandAndTestStream()
        {
            // Shared static empty collections are assigned so bindings never see null. Each setter
            // still raises a change notification.
            ResultsTree = s_emptyDomainsCollection;
            ResultsStrings = s_emptyStringsCollection;
        }

        private static IEnumerable<RoutingQueryResult> GetQueryResults(SubjectAndQueryResults subjectResults) => subjectResults.QueryResults;

        private static IEnumerable<string> FormatQueryResults(SubjectAndQueryResults subjectResults)
        {
            return subjectResults.QueryResults.SelectMany(FormatCommandAndTestStream);
        }
    }

    /// <summary>
    ///     This class represents a node in the tree of routable IO domains. Usually, a node represents a concrete IO domain (
    ///     e.g. IoStyle). However, if desired, nodes may also represent abstract groups of IO domains. In such a case, the node
    ///     will assume a composite state.
    ///     This class may be used to visualize routing opportunities.
    /// </summary>
    public class ToolboxDictionaryRegistryTree : ViewModel, IEnumerable<ToolboxDictionaryRegistryTree>
    {
        /// <summary>
        /// This is fixed at construction and is passed down when children are rebuilt, so a whole
        /// subtree is either collapsed or not.
        /// </summary>
        private readonly bool wrapNestedResults;

        /// <summary>
        ///     This field holds a list of result objects; the first entry represents the root, every successive entry goes deeper
        ///     into the hierarchy, the last entry represents a leaf-node.
        /// </summary>
        private RoutingQueryResult[] wrappedQueryResults;

        /// <summary>
        ///     These fields are cached properties.
        /// </summary>
        private string name;

        private string label;
        private string formatName;
        private QueryResultFlags flags;

        /// <summary>
        ///     This field indicates whether the parent node is flagged as 'hidden'.
        /// </summary>
        private bool parentDomainIsHidden;

        private readonly object flagsLock = new object();

        /// <summary>
        ///     This field indicates whether the parent node is flagged as 'online'.
        /// </summary>
        private bool parentDomainIsOnline = true;

        /// <summary>
        ///     Initializes an instance of this class.
        /// </summary>
        /// <param name="urlList">A query result object holding information about the represented I/O domain.</param>
        /// <param name="cancelInitialized">
        ///     False to indicate that this node should not receive children, true, if all nested query
        ///     results shall be wrapped separately.
        /// </param>
        public ToolboxDictionaryRegistryTree(RoutingQueryResult urlList, bool cancelInitialized = true)
        {
            wrapNestedResults = cancelInitialized;
            // With wrapping on, the chain of single nested results is collapsed into one node,
            // root first and leaf last. With wrapping off, the node holds only the given result,
            // so its Nested results become children.
            wrappedQueryResults = wrapNestedResults ? RoutingQueryResult.Collapse(urlList).ToArray() : new[] { urlList };
            // Same order as in TestPackageAndTestStream: the children must exist before
            // UpdateProperties, so the initial hidden and online state reaches them.
            UpdateChildDomains();
            UpdateProperties();
        }

        /// <summary>
        ///     This event occurs after <see cref="SubjectIsRouted" /> has been changed.
        /// </summary>
        public event EventHandler SubjectIsRoutedChanged;

        /// <summary>
        ///     Returns a list of query results represented by this node.
        ///     This list will have at least one entry, namely, the most-nested one.
        ///     As long as this node does not indicate an exact I/O domain, the list will hold more entries, in that case, the
        ///     most-nested entry indicates the most precise I/O domain, the second-most-nested entry restricts the first one, and
        ///     so on; the entry at position zero of the list indicates the least precise I/O domain.
        /// </summary>
        public IEnumerable<RoutingQueryResult> WrappedQueryResults => wrappedQueryResults.ToArray();

        /// <summary>
        ///     Gets the query result item, with which the hierarchy is entered, i.e. which defines the least precise I/O domain
        ///     represented by this node. In the usual situation, this node wraps a concrete I/O domain, e.g. IoStyle.
        /// </summary>
        internal RoutingQueryResult LeastNestedWrappedQueryResult
        {
            get
            {
                var results = wrappedQueryResults;
                // A null or empty chain yields null here. UpdateProperties and ToString
                // dereference the result without checking.
                if (results == null || results.Length <= 0) return null;
                return results[0];
            }
        }

        /// <summary>
        ///     Gets the query result item, which defines the most-specific I/O domain represented by this node, i.e. defines a
        ///     concrete I/O group.
        /// </summary>
        public RoutingQueryResult MostNestedWrappedQueryResult
        {
            get
            {
                var results = wrappedQueryResults;
                if (results == null || results.Length <= 0) return null;
                return results[results.Length - 1];
            }
        }

        /// <summary>
        ///     Gets the internal name of the wrapped I/O domains.
        /// </summary>
        public string Name
        {
            get { return name; }
            private set
            {
                // Name, Label and FormatName notify only on an actual change, unlike the
                // ResultsTree and ResultsStrings setters, which always notify.
                if (name == value) return;
                name = value;
                UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets the human-readable name of the wrapped I/O domain.
        /// </summary>
        public string Label
        {
            get { return label; }
            private set
            {
                if (label == value) return;
                label = value;
                UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets the format name of the wrapped I/O domain.
        /// </summary>
        public string FormatName
        {
            get { return formatName; }
            private set
            {
                if (formatName == value) return;
                formatName = value;
                UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets item flags. This property holds multiple composite values.
        /// </summary>
        public QueryResultFlags Flags => flags;

        /// <summary>
        ///     Gets whether this node wraps input domains, i.e. whether the most-nested wrapped query result represents a
        ///     source (input) domain.
        /// </summary>
        public bool IsSource
        {
            get { return HasFlags(QueryResultFlags.IsSource); }
            private set
            {
                if (SetFlags(QueryResultFlags.IsSource, value)) UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets whether this node wraps output domains, i.e. whether the most-nested wrapped query result represents a
        ///     destination (output) domain.
        /// </summary>
        public bool IsDestination
        {
            get { return HasFlags(QueryResultFlags.IsDestination); }
            private set
            {
                if (SetFlags(QueryResultFlags.IsDestination, value)) UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this node represents an online resource. Returns true, if all of the following
        ///     conditions are true:
        ///     (1) the parent node is marked as online, and (2) all of the wrapped query results report to be online.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                // All of the wrapped results must be online, so one offline level anywhere in a
                // collapsed chain takes the whole node offline.
                return ParentDomainIsOnline && wrappedQueryResults.All(IsResultOnline);
            }
        }

        /// <summary>
        ///     Gets/sets the online state of the parent node. Setting this property will update the online state of this node
        ///     and its descendants, if the resulting online state has been changed.
        /// </summary>
        private bool ParentDomainIsOnline
        {
            get { return parentDomainIsOnline; }
            set
            {
                if (parentDomainIsOnline != value)
                {
                    // If the online state before notification differs from the state after notification ...
                    var wasOnline = IsOnline;
                    parentDomainIsOnline = value;
                    // Updates cascade only when the effective state flips. A child already offline
                    // from its own query results stays offline whatever its parent does, so the
                    // walk stops at that child.
                    if (wasOnline != IsOnline) UpdateOnlineState(); //  ... raise PCE and update
                    // online state of descendants.
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this node represents a hidden resource. Returns true, if at least one of the
        ///     following
        ///     conditions is true:
        ///     (1) the parent node is marked as hidden, or (2) at least one of the wrapped query results reports to be
        ///     marked as hidden.
        /// </summary>
        public bool IsHidden => ParentDomainIsHidden || wrappedQueryResults.Any((IsResultHidden));

        /// <summary>
        ///     Gets/sets the hidden state of the parent node. Setting this property will trigger a property change event, if the
        ///     value has been changed.
        /// </summary>
        private bool ParentDomainIsHidden
        {
            get { return parentDomainIsHidden; }
            set
            {
                if (parentDomainIsHidden != value)
                {
                    // If the hidden state before notification differs from the state after notification ...
                    var wasHidden = IsHidden;
                    parentDomainIsHidden = value;
                    // The cascade stops at any child that is hidden by its own query results,
                    // because its effective state does not change.
                    if (wasHidden != IsHidden) UpdateHiddenState(); //  ... raise PCE and update
                    // hidden state of descendants.
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the underlying I/O domains are routable, that is, get whether the underlying I/O
        ///     domains can be routed to.
        /// </summary>
        public bool SubjectIsRoutable
        {
            get { return HasFlags(QueryResultFlags.CanRoute); }
            private set
            {
                if (SetFlags(QueryResultFlags.CanRoute, value)) UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the underlying I/O domains are routed, that is, whether routing to the
        ///     underlying I/O domains is currently active.
        /// </summary>
        public bool SubjectIsRouted
        {
            get { return HasFlags(QueryResultFlags.IsRouted); }
            private set
            {
                if (!SetFlags(QueryResultFlags.IsRouted, value)) return;
                UncheckReferenceAndTestStream();
                // SubjectIsRoutedChanged fires only when the flag has actually changed.
                var handler = SubjectIsRoutedChanged;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether any of the underlying I/O domains are routed, that is, if routing to at least one
        ///     of the underlying I/O domains is currently active.
        ///     If only a single I/O domain is represented by this viewmodel, then <see cref="AnyIsRouted" /> provides the same
        ///     value as <see cref="SubjectIsRouted" />.
        /// </summary>
        public bool AnyIsRouted
        {
            get { return HasFlags(QueryResultFlags.AnyIsRouted); }
            private set
            {
                if (SetFlags(QueryResultFlags.AnyIsRouted, value)) UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the wrapped I/O domains are routed to any child nodes.
        /// </summary>
        public bool SubjectIsRoutedToAnyChildren
        {
            get { return HasFlags(QueryResultFlags.AnyRoutedInChildren); }
            internal set
            {
                if (SetFlags(QueryResultFlags.AnyRoutedInChildren, value)) UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the wrapped I/O domains are routed to all child nodes.
        /// </summary>
        public bool AllChildrenAreRouted
        {
            get { return HasFlags(QueryResultFlags.AllRoutedInChildren); }
            internal set
            {
                if (SetFlags(QueryResultFlags.AllRoutedInChildren, value)) UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets/sets a value indicating whether the wrapped I/O domains are currently selected by the user.
        /// </summary>
        public bool IsSelected
        {
            get { return HasFlags(QueryResultFlags.IsSelected); }
            set
            {
                if (SetFlags(QueryResultFlags.IsSelected, value)) UncheckReferenceAndTestStream();
            }
        }

        /// <summary>
        ///     Gets a list of child nodes or null, if no child nodes exist.
        /// </summary>
        public List<ToolboxDictionaryRegistryTree> ChildDomains { get; private set; }

        /// <summary>
        ///     Determines whether this node wraps a query result with the address of the specified query result.
        /// </summary>
        /// <param name="queryResult">An I/O domain (group) representation.</param>
        /// <returns>
        ///     True, if one of the wrapped query results has the address of <paramref name="queryResult" />,
        ///     false, otherwise.
        /// </returns>
        internal bool AttachAssistantAndTestStream(RoutingQueryResult queryResult)
        {
            return wrappedQueryResults.Any(Test);

            // Nodes are matched by address only, so a result with the same address but changed
            // state still matches.
            bool Test(RoutingQueryResult candidate) => candidate.Address.Equals(queryResult.Address);
        }

        /// <summary>
        ///     Finds the wrapped query result with the address of the specified query result.
        /// </summary>
        /// <param name="queryResult">An I/O domain (group) representation.</param>
        /// <returns>
        ///     The wrapped query result with the address of <paramref name="queryResult" />, or null, if there is none.
        /// </returns>
        internal RoutingQueryResult DeployReferenceAndTestStream(RoutingQueryResult queryResult)
        {
            var results = wrappedQueryResults;
            if (results == null) return null;
            var address = queryResult.Address;
            // The first match wins; if the chain held the same address twice, later entries would
            // never be returned.
            return results.FirstOrDefault((Test));

            bool Test(RoutingQueryResult candidate) => candidate.Address.Equals(address);
        }


        /// <summary>
        ///     Updates this object by updating the wrapped query result with the same address from the specified updated
        ///     query result.
        /// </summary>
        /// <param name="queryResult">An updated query result; its address must exist for this viewmodel.</param>
        internal void TestPackageAndTestStream(RoutingQueryResult queryResult)
        {
            var existing = DeployReferenceAndTestStream(queryResult);
            // Updates must target an address this node already wraps. An unknown address throws
            // instead of being silently ignored.
            if (existing == null) throw new ArgumentException("Unknown query result", nameof(queryResult));

            existing.UpdateFrom(queryResult);
            // UpdateFrom may have changed how deep the chain collapses, so the chain is rebuilt
            // from the root. It is only replaced, with wrapping on, when its length differs. When
            // the length is the same, the existing array, whose entries were updated in place, is
            // kept.
            var collapsed = RoutingQueryResult.Collapse(LeastNestedWrappedQueryResult).ToArray();
            if (wrapNestedResults && collapsed.Length != wrappedQueryResults.Length) wrappedQueryResults = collapsed;
            // Children are rebuilt before UpdateProperties runs, because UpdateHiddenState and
            // UpdateOnlineState push the new state into ChildDomains. If the order were reversed,
            // that state would go to the old children that are about to be discarded.
            UpdateChildDomains();
            UpdateProperties();
        }

        /// <summary>
        ///     Updates the child nodes from the nested query results.
        /// </summary>
        private void UpdateChildDomains()
        {
            // This assumes wrappedQueryResults is non-empty; an empty chain would make
            // MostNestedWrappedQueryResult null and this line would throw.
            var nested = MostNestedWrappedQueryResult.Nested;
            // ChildDomains is null rather than empty when there are no nested results; the
            // enumerator and both state cascades check for null.
            ChildDomains = nested != null ? GroupFactoryRegistryTree.HideMethod(nested, wrapNestedResults).ToList() : null;
        }

        /// <summary>
        ///     Gets a value indicating whether the cached flags contain all of the specified flags.
        /// </summary>
        /// <param name="flagsToCheck">The flags checked for.</param>
        /// <returns>True, if all specified flags are set, false, otherwise.</returns>
        private bool HasFlags(QueryResultFlags flagsToCheck)
        {
            return (flags & flagsToCheck) == flagsToCheck;
        }

        /// <summary>
        ///     Sets or clears the specified flags. Returns true, if the flags have been changed.
        /// </summary>
        private bool SetFlags(QueryResultFlags flagsToSet, bool value)
        {
            bool changed;
            // Only the read-modify-write of flags is locked; HasFlags reads from property getters
            // are not locked, so they may observe a value that is being changed.
            lock (flagsLock)
            {
                if (value)
                {
                    // HasFlags requires all bits, so for a multi-bit mask a partially set value
                    // still counts as a change and the OR sets the missing bits.
                    changed = !HasFlags(flagsToSet);
                    if (changed) flags |= flagsToSet;
                }
                else
                {
                    changed = HasFlags(flagsToSet);
                    // Clearing uses XOR, which is only correct because the branch above has
                    // already established that every bit in flagsToSet is set; without that check
                    // the XOR would turn unset bits on.
                    if (changed) flags ^= flagsToSet;
                }
            }

            // The Flags change notification is raised outside the lock, so handlers never run
            // while flagsLock is held.
            if (changed) UncheckReferenceAndTestStream(nameof(Flags));
            return changed;
        }

        /// <summary>
        ///     Updates cached name and routing properties in response to changed query result objects.
        /// </summary>
        private void UpdateProperties()
        {
            var leastNested = LeastNestedWrappedQueryResult;
            // Names come from the root of the chain, but routing state comes from the leaf. For a
            // collapsed chain like group → subgroup → domain, the label is the group's while the
            // routed flags are the domain's.
            Name = leastNested.DisplayName;
            // If the root has no Label, the display name is used instead, so Label is null only
            // when DisplayName is null too.
            Label = leastNested.Label ?? Name;
            FormatName = leastNested.FormatName;
            var mostNested = MostNestedWrappedQueryResult;
            IsSource = mostNested.IoStyle == IoStyle.Source;
            IsDestination = mostNested.IoStyle == IoStyle.Destination;
            SubjectIsRoutable = mostNested.SubjectIsRoutable;
            SubjectIsRouted = mostNested.SubjectIsRouted;
            AnyIsRouted = mostNested.AnyIsRouted;
            UpdateHiddenState();
            UpdateOnlineState();
            // This is always reset to false on every update; nothing in this class sets it to
            // true, so any true value must be applied afterwards through the internal setter.
            SubjectIsRoutedToAnyChildren = false;
        }
        
        /// <summary>
        ///     Determines/caches the hidden state of this node.
        ///     Raises property change events for this node and all child nodes, if value has been changed.
        /// </summary>
        private void UpdateHiddenState()
        {
            // The Hidden flag caches the computed IsHidden, and the IsHidden notification is
            // raised every time, even when the value has not changed.
            var hidden = IsHidden;
            SetFlags(QueryResultFlags.Hidden, hidden);
            UncheckReferenceAndTestStream(nameof(IsHidden));
            var children = ChildDomains;
            if (children != null)
                foreach (var child in children)
                    child.ParentDomainIsHidden = hidden; // this also triggers PCEs for child nodes.
        }

        /// <summary>
        ///     Determines/caches the online state of this node.
        ///     Raises property change events for this node and all child nodes, if value has been changed.
        /// </summary>
        private void UpdateOnlineState()
        {
            // This caches IsOnline in the flags and pushes it to every child. Each child combines
            // it with its own results, so a node is online only if all of its ancestors are.
            var online = IsOnline;
            SetFlags(QueryResultFlags.IsOnline, online);
            UncheckReferenceAndTestStream(nameof(IsOnline));
            var children = ChildDomains;
            if (children != null)
                foreach (var child in children)
                    child.ParentDomainIsOnline = online; // this also triggers PCEs for child nodes.
        }

        /// <summary>
        ///     <see cref="IEnumerable" />
        /// </summary>
        /// <returns><see cref="IEnumerator" /></returns>
        public IEnumerator<ToolboxDictionaryRegistryTree> GetEnumerator()
        {
            var children = ChildDomains;
            // A leaf node enumerates as empty instead of throwing, even though ChildDomains is
            // null.
            return children == null ? Enumerable.Empty<ToolboxDictionaryRegistryTree>().GetEnumerator() : children.GetEnumerator();
        }

        public override string ToString()
        {
            return LeastNestedWrappedQueryResult.ToString();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static bool IsResultOnline(RoutingQueryResult queryResult)
        {
            return queryResult.IsOnline;
        }

        private static bool IsResultHidden(RoutingQueryResult queryResult)
        {
            return queryResult.IsHidden;
        }
    }
}
