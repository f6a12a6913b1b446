/*
 * Wraps a chain of routing query results as one tree node and keeps a set of flag bits, display
 * text and child nodes in step with that chain. When collapsing is on, RoutingQueryResult.Collapse
 * merges a result with its nested results, from least nested at index 0 to most nested at the end.
 * Name, label and format come from the first result. Direction and routing state come from the
 * last result, and the children come from its Nested results. Online and hidden states are worked
 * out from the node's own results and its parent's state, and are pushed down to the children.
 * InsertBuilder merges an updated result and then rebuilds the node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UIFramework;

namespace Routing.ViewModels
{
	using SST = SymbolTypeServerLayout;

	public class SymbolTypeServerLayout : ViewModel, IEnumerable<SST>
    {
        /// <summary>
        /// Guards the read-modify-write of flags in SetFlag; HasFlag itself reads the field without
        /// taking the lock.
        /// </summary>
        private readonly object flagsLock = new object();

        /// <summary>
        /// Chooses whether the chain is collapsed in the constructor and InsertBuilder, and is
        /// passed on when child nodes are built.
        /// </summary>
        private readonly bool collapseNested;

        /// <summary>
        /// Index 0 is the least nested result and the last index the most nested; with collapsing
        /// off it holds exactly one result. InsertBuilder may replace the whole array, so readers
        /// copy the reference to a local before indexing it.
        /// </summary>
        private RoutingQueryResult[] queryResults;

        /// <summary>
        /// Returns null when the array is null or empty, and the first element otherwise.
        /// </summary>
        internal RoutingQueryResult LeastNestedWrappedQueryResult
        {
            get
            {
                var wrappedQueryResults = queryResults;
                return wrappedQueryResults != null && wrappedQueryResults.Length > 0 ?
                    wrappedQueryResults[0] : null;
            }
        }

        public RoutingQueryResult MostNestedWrappedQueryResult
        {
            get
            {
                var wrappedQueryResults = queryResults;
                return wrappedQueryResults != null && wrappedQueryResults.Length > 0 ?
                    wrappedQueryResults[wrappedQueryResults.Length - 1] : null;
            }
        }

        public IEnumerable<RoutingQueryResult> WrappedQueryResults
        {
            // ToArray gives callers a new array, so they cannot change the held one.
            get { return queryResults.ToArray(); }
        }

        private string name;

        /// <summary>
        /// Name, Label and FormatName skip RebuildFunction when the new value equals the current
        /// one.
        /// </summary>
        public string Name
        {
            get { return name; }
            private set
            {
                if (name == value) return;
                name = value;
                RebuildFunction("Name");
            }
        }

        private string label;

        public string Label
        {
            get { return label; }
            private set
            {
                if (label == value) return;
                label = value;
                RebuildFunction("Label");
            }
        }

        private string formatName;

        public string FormatName
        {
            get { return formatName; }
            private set
            {
                if (formatName == value) return;
                formatName = value;
                RebuildFunction("FormatName");
            }
        }

        private QueryResultFlags flags;

        /// <summary>
        /// There is no setter; bits change only through SetFlag, which also calls
        /// RebuildFunction("Flags") on each actual change.
        /// </summary>
        public QueryResultFlags Flags
        {
            get {return flags;}
        }

        public bool IsSource
        {
            // The flag-backed setters call RebuildFunction for the property only when SetFlag
            // reports that the bit really changed.
            get {return HasFlag(QueryResultFlags.Source);}
            private set
            {
                if (SetFlag(QueryResultFlags.Source, value))
                    RebuildFunction("IsSource");
            }
        }

        public bool IsDestination
        {
            get {return HasFlag(QueryResultFlags.Destination);}
            private set
            {
                if (SetFlag(QueryResultFlags.Destination, value))
                    RebuildFunction("IsDestination");
            }
        }

        public bool IsOnline
        {
            // Computed on each read rather than taken from the Online flag: true only when the
            // parent is online and every wrapped result is online. The Online flag holds the value
            // from the last UpdateOnline call.
            get { return ParentDomainIsOnline && queryResults.All(IsResultOnline); }
        }

        /// <summary>
        /// Starts true, so a node with no parent depends only on its own results.
        /// </summary>
        private bool parentDomainIsOnline = true;

        private bool ParentDomainIsOnline
        {
            get { return parentDomainIsOnline; }
            set
            {
                if (parentDomainIsOnline != value)
                {
                    // The effective value is compared before and after the change, and
                    // UpdateOnline runs only when it differs. For example, if a child already has
                    // an offline result, its parent going offline leaves IsOnline false, so
                    // nothing further is pushed to the child's subtree.
                    var isOnline = IsOnline;
                    parentDomainIsOnline = value;
                    if (isOnline != IsOnline)
                        UpdateOnline();
                }
            }
        }

        public bool IsHidden
        {
            // True when the parent is hidden or any single wrapped result is hidden; this is the
            // opposite of IsOnline, which needs all results online.
            get { return ParentDomainIsHidden || queryResults.Any(IsResultHidden); }
        }

        private bool parentDomainIsHidden;

        private bool ParentDomainIsHidden
        {
            get { return parentDomainIsHidden; }
            set
            {
                if (parentDomainIsHidden != value)
                {
                    // Works the same way as ParentDomainIsOnline: UpdateHidden runs only when the
                    // effective hidden state flips.
                    var IsHidden = this.IsHidden;
                    parentDomainIsHidden = value;
                    if (IsHidden != this.IsHidden)
                        UpdateHidden();
                }
            }
        }

        public bool SubjectIsRoutable
        {
            get {return HasFlag(QueryResultFlags.SubjectIsRoutable);}
            private set
            {
                if (SetFlag(QueryResultFlags.SubjectIsRoutable, value))
                    RebuildFunction("SubjectIsRoutable");
            }
        }

        public bool SubjectIsRouted
        {
            get {return HasFlag(QueryResultFlags.SubjectIsRouted);}
            private set
            {
                if (SetFlag(QueryResultFlags.SubjectIsRouted, value))
                    RebuildFunction("SubjectIsRouted");
            }
        }

        public bool AnyIsRouted
        {
            get {return HasFlag(QueryResultFlags.AnyIsRouted);}
            private set
            {
                if (SetFlag(QueryResultFlags.AnyIsRouted, value))
                    RebuildFunction("AnyIsRouted");
            }
        }

        public bool SubjectIsRoutedToAnyChildren
        {
            get {return HasFlag(QueryResultFlags.SubjectIsRoutedToAnyChildren);}
            // The setter is internal, so code outside the class can set this, but UpdateProperties
            // sets it back to false on each rebuild.
            internal set
            {
                if (SetFlag(QueryResultFlags.SubjectIsRoutedToAnyChildren, value))
                    RebuildFunction("SubjectIsRoutedToAnyChildren");
            }
        }

        public bool AllChildrenAreRouted
        {
            get {return HasFlag(QueryResultFlags.AllChildrenAreRouted);}
            internal set
            {
                if (SetFlag(QueryResultFlags.AllChildrenAreRouted, value))
                    RebuildFunction("AllChildrenAreRouted");
            }
        }

        public bool IsSelected
        {
            get { return HasFlag(QueryResultFlags.Selected); }
            set
            {
                if (SetFlag(QueryResultFlags.Selected, value))
                    RebuildFunction("IsSelected");
            }
        }

        /// <summary>
        /// Null when the most nested result has no Nested results; GetEnumerator treats that as no
        /// children.
        /// </summary>
        private List<SST> children;

        public List<SST> ChildDomains
        {
            get { return children; }
            private set { children = value; }
        }

        public SymbolTypeServerLayout(RoutingQueryResult queryResult, bool collapse = true)
        {
            collapseNested = collapse;

            // When collapsing is on, the whole chain from Collapse is stored; otherwise only the
            // given result is stored.
            queryResults = collapseNested ?
                RoutingQueryResult.Collapse(queryResult).ToArray() : new[] {queryResult};

            // Children must exist before UpdateProperties, because UpdateHidden and UpdateOnline
            // push state into ChildDomains.
            UpdateChildDomains();
            UpdateProperties();
        }

        internal bool ClearDockingPane(RoutingQueryResult queryResult)
        {
            // A match is decided only by equal address strings against any result in the chain.
            return queryResults.Any(wrappedDomain => wrappedDomain.AddressString.Equals(queryResult.AddressString));
        }

        /// <summary>
        /// Returns the wrapped result whose address string equals the target's, or null when there
        /// is no match or the array is null.
        /// </summary>
        internal RoutingQueryResult ProcessCondition(RoutingQueryResult target)
        {
            var wrappedQueryResults = queryResults;
            if (wrappedQueryResults == null)
            {
                return null;
            }

            var AddressString = target.AddressString;
            return wrappedQueryResults.FirstOrDefault(queryResult => queryResult.AddressString.Equals(AddressString));
        }

        internal void InsertBuilder(RoutingQueryResult updatedResult)
        {
            var queryResult = ProcessCondition(updatedResult);
            if (queryResult == null)
            {
                // Updates are accepted only for results already in this node's chain.
                throw new ArgumentException("Unknown query result", "queryResult");
            }

            queryResult.UpdateFrom(updatedResult);

            // The chain is collapsed again from its first result, because the update may change
            // how deep the chain goes. It is replaced only when collapsing is on and the length
            // changed.
            var collapsed = RoutingQueryResult.Collapse(LeastNestedWrappedQueryResult).ToArray();
            if (collapseNested && collapsed.Length != queryResults.Length)
                queryResults = collapsed;

            // The children are rebuilt from scratch and the properties worked out again, in the
            // same order the constructor uses.
            UpdateChildDomains();
            UpdateProperties();
        }

        private void UpdateChildDomains()
        {
            var MostNestedChildren = MostNestedWrappedQueryResult.Nested;
            ChildDomains = MostNestedChildren != null ?
                MenuItemStackServerLayout.DisconnectAspect(MostNestedChildren, collapseNested).ToList() : null;
        }

        private bool HasFlag(QueryResultFlags flag)
        {
            // Every bit of flag must be set; a flag with more than one bit returns false if any
            // one of them is clear.
            return (flags & flag) == flag;
        }

        /// <summary>
        /// Returns true only when the stored bits actually changed. Setting uses OR. Clearing uses
        /// XOR, but only after HasFlag has confirmed all the bits are set, so XOR clears them. For
        /// example, with Source|Selected stored, SetFlag(Selected, false) leaves only Source and
        /// returns true.
        /// </summary>
        private bool SetFlag(QueryResultFlags flag, bool value)
        {
            bool mask;
            lock (flagsLock)
            {
                if (value)
                {
                    mask = !HasFlag(flag);
                    if (mask)
                    {
                        flags |= flag;
                    }
                }
                else
                {
                    mask = HasFlag(flag);
                    if (mask)
                    {
                        flags ^= flag;
                    }
                }
            }

            // RebuildFunction is called after the lock is released.
            if (mask)
            {
                RebuildFunction("Flags");
            }

            return mask;
        }

        private void UpdateProperties()
        {
            var firstResult = LeastNestedWrappedQueryResult;
            Name = firstResult.DisplayName;
            // Falls back to the display name when the first result has no label.
            Label = firstResult.Label ?? Name;
            FormatName = firstResult.FormatName;

            var lastResult = MostNestedWrappedQueryResult;
            // Output marks a source and Input a destination; any other direction leaves both
            // false.
            IsSource = (lastResult.IoStyle == IoStyle.Output);
            IsDestination = (lastResult.IoStyle == IoStyle.Input);
            SubjectIsRoutable = lastResult.SubjectIsRoutable;
            SubjectIsRouted = lastResult.SubjectIsRouted;
            AnyIsRouted = lastResult.AnyIsRouted;

            // Both calls always notify and push the state down, so children pick up the current
            // parent state after each rebuild.
            UpdateHidden();
            UpdateOnline();
            SubjectIsRoutedToAnyChildren = false;
        }

        private void UpdateHidden()
        {
            var IsHidden = this.IsHidden;
            // The current computed value is stored as the Hidden bit, and
            // RebuildFunction("IsHidden") runs whether or not it changed.
            SetFlag(QueryResultFlags.Hidden, IsHidden);
            RebuildFunction("IsHidden");

            var wrappedChildren = ChildDomains;
            if (wrappedChildren == null)
            {
                return;
            }

            foreach (var domain in wrappedChildren)
            {
                // Each child's setter continues down its own subtree only if its own hidden state
                // changes.
                domain.ParentDomainIsHidden = IsHidden;
            }
        }

        private void UpdateOnline()
        {
            var IsOnline = this.IsOnline;
            SetFlag(QueryResultFlags.Online, IsOnline);
            RebuildFunction("IsOnline");

            var wrappedChildren = ChildDomains;
            if (wrappedChildren == null)
            {
                return;
            }

            foreach (var domain in wrappedChildren)
            {
                // Children below recompute IsOnline and continue down only where their result
                // changes.
                domain.ParentDomainIsOnline = IsOnline;
            }
        }

        public IEnumerator<SST> GetEnumerator()
        {
            var childDomains = ChildDomains;
            // Enumerating a node yields its child nodes, or nothing when there are none.
            return childDomains != null ? childDomains.GetEnumerator() : Enumerable.Empty<SST>().GetEnumerator();
        }

        public override string ToString()
        {
            return LeastNestedWrappedQueryResult.ToString();
        }

        private static bool IsResultOnline(RoutingQueryResult queryResult)
        {
            return queryResult.IsOnline;
        }

        private static bool IsResultHidden(RoutingQueryResult queryResult)
        {
            return queryResult.IsHidden;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
